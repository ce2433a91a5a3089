/*
 * Registers the two web service providers as supported for this connection type and hands out a
 * new WSSchema for reading metadata.
 */
namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
  using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings;
  using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
  using IxbeDor.Insight.DBCore;

  public class WSConnectionSettings : BaseSqlConnectionSettings
  {
    public WSConnectionSettings()
    {
      // Providers are added in the constructor, so every instance lists both.
      this._supportedproviderNames.Add(new WSProvider());
      this._supportedproviderNames.Add(new SvcWsProvider());
    }

    public override string Name => "Web Service";

    public override IDataBaseSchema GetDataBaseSchema()
    {
      return new WSSchema();
    }

    public override EDatabaseType DatabaseType => EDatabaseType.WS;
  }
}
