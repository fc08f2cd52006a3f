/*
 * Responder contract that handles an example event from its arguments.
 */
namespace JalveVio.Core.Events
{
    public interface IExampleEventResponder
    {
        void HandleExampleEvent(ExampleEventArguments arguments);
    }
}
