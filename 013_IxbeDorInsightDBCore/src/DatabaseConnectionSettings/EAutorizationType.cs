/*
 * Lists two authorization modes, None (0) and Login (1), with their numeric values set explicitly.
 */
using IxbeDor.Insight.Common.Exceptions;

using System.Xml.Serialization;
using System.Windows.Forms;
using IxbeDor.Insight.Common;

using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings;

public enum EAutorizationType
{
    None = 0,
    Login = 1,
}
