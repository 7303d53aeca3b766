namespace Melrinix.GLog.Utilities
{

    public class Enums
    {
        /// <summary>
        /// Stored as int (Debug 0 to Fatal 4); add new levels only at the end.
        /// </summary>
        public enum LogLevel
        {
            Debug, //Some examples of a debug log: SQL queries used in a database call, HTTP headers sent together with a request
            Info,  //service started OK, A text message is being sent
            Warn,  //disk is running out of space, Response for email sending request is taking longer than 10 seconds.
            Error, //db context did not disposed properly, connectoin closed before data was retrieved
            Fatal,  // throwable that probably causes the termination of the service
        };
    }
}
