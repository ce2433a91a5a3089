/*
 * Declares a disposable dialog that edits connection information and can show a test button backed
 * by a connection test provider.
 */
using System;
using System.Windows.Forms;

namespace IxbeDor.Insight.DBCore.Controls;

public interface IAdvancedConnectionInformationDialog : IDisposable
{
    DialogResult ShowDialog(ConnectionInformation information, IConnectionTestProvider provider);
    ConnectionInformation ConnectionString { get; set; }
    bool ShowTestButton { set; }
}
