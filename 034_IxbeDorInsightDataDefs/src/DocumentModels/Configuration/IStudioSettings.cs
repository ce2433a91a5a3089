/*
 * Groups the configuration, scheduler, state engine and project settings objects, each readable
 * and replaceable.
 */
namespace IxbeDor.Insight.DataDefs.DocumentModels.Configuration
{
    public interface IStudioSettings
    {
        ConfigurationSettings ConfigurationSettings { get; set; }
        SchedulerConfiguration SchedulerConfiguration { get; set; }
        StateEngineServiceSettings StateEngineServiceSettings { get; set; }
        ProjectSettings ProjectSettings { get; set; }
    }
}
