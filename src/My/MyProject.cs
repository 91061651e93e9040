/*
 * Keeps a single MyApplication instance, created once, and returns that same instance from
 * Application.
 */
namespace CopyNETFiles_BartPE.My {
    using System.ComponentModel;
    using System.Diagnostics;
    
    
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal static class MyProject {
        
        private static readonly MyApplication application = new MyApplication();
        
        /// <summary>
        /// DebuggerHidden stops the debugger from stepping into this getter.
        /// </summary>
        [DebuggerHidden()]
        internal static MyApplication Application {
            get {
                return application;
            }
        }
    }
}
