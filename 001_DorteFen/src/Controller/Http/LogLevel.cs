/*
 * Nests the Log_Level enum, whose integer value, ALL = 0 through OFF = 7, LogManager sends.
 */
namespace DorteFen.Controller.Http
{
    public class LogLevel
    {
        public enum Log_Level
        {
            ALL = 0, TRACE = 1, DEBUG = 2, INFO = 3,
            WARN = 4, ERROR = 5, FATAL = 6, OFF = 7
        }
    }
}
