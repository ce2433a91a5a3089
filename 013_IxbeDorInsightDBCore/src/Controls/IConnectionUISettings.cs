/*
 * Declares settings for a connection UI: which buttons and modes to show, an Init call, and
 * conversion of database names in both directions.
 */
namespace IxbeDor.Insight.DBCore.Controls;

public interface IConnectionUISettings
{
    bool ShowAdvancedButton { get; }
    bool ShowOnDemandUsages { get; }
    bool Is32ModeAvailable { get; }
    void Init();
    string ConvertDataBaseName(string name);
    string ConvertToDatabaseName(string name);
}
