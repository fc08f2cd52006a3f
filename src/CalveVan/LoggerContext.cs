using System.Threading;
namespace CalveVan {
        // thread local context tracking the current serial controller from the logger's perspective(used when logging multi threaded operations to serial)
    public static class LoggerContext {
        
        /// <summary>
        /// AsyncLocal flows the value into async continuations and tasks started from this context,
        /// so each flow logs against its own controller.
        /// </summary>
        private static readonly AsyncLocal<SerialController> currentControllerContext = new AsyncLocal<SerialController>();

        public static SerialController CurrentControllerContext {
            get => currentControllerContext.Value;
            set => currentControllerContext.Value = value;
        }

    }
}
