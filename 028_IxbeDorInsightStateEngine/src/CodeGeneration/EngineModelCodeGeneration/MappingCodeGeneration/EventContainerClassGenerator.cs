/*
 * Declares a class whose only member is an empty public constructor.
 */
namespace IxbeDor.Insight.StateEngine.CodeGeneration.EngineModelCodeGeneration.MappingCodeGeneration
{
    class EventContainerClassGenerator
    {
        public EventContainerClassGenerator()
        {            
        }        
    }
}
