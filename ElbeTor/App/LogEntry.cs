/*
 * Stores one log record as three independent, settable values: a Level, a message text and a
 * module name. Nothing is validated or computed, so each property returns exactly what was last
 * assigned.
 */
namespace App {
    using System.Collections.Concurrent;
    
    
    internal class LogEntry {
        
        private Level logType;
        
        private string message;
        
        private string module;
        
        /// <summary>
        /// Every field starts at its default, so callers fill the properties after construction.
        /// </summary>
        public LogEntry() {
        }

        public Level LogType {
            get {
                return logType;
            }
            set {
                logType = value;
            }
        }

        
        public string Message {
            get {
                return message;
            }
            set {
                message = value;
            }
        }

        
        public string Module {
            get {
                return module;
            }
            set {
                module = value;
            }
        }
    }
}
