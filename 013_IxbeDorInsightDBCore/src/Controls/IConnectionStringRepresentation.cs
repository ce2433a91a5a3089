/*
 * Describes an editor for one part of a connection string, held as key-value pairs, that raises an
 * event on change and can check its data.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.Controls;

public interface IConnectionStringRepresentation
{
    event EventHandler ConnectionStringChanged;
    bool ReadOnly { get; set; }
    void SetConnectionStringPart(Dictionary<string, string> connectionPart);
    Dictionary<string, string> GetConnectionstringPart();
    bool IsDataValid();
}
