// Stand-in for NCLog, the maker's logger, which is not published. It holds only the two members
// that the library calls and writes each line, with the time, to standard error.
using System;

namespace NCLog
{
    public class Logger
    {
        #region variable
        private static readonly Logger _Instance = new Logger();
        #endregion variable

        #region public_function
        /// <summary>
        /// The one logger of the process.
        /// </summary>
        public static Logger Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Writes the message, after the current time, as one line to standard error.
        /// </summary>
        public void Info(string message)
        {
            Console.Error.WriteLine(string.Format("{0:HH:mm:ss.fff} INFO {1}", DateTime.Now, message));
        }
        #endregion public_function
    }
}
