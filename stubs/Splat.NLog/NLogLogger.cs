// Stand-in for Splat.NLog: registers a Splat log manager whose loggers hand every message on to NLog, one NLog
// logger per type, wrapped in Splat's full logger.
using System;
using System.ComponentModel;

namespace Splat.NLog
{
    public static class MutableDependencyResolverExtensions
    {
        public static void UseNLogWithWrappingFullLogger(this IMutableDependencyResolver instance) =>
            instance.RegisterConstant(
                new FuncLogManager(type => new WrappingFullLogger(new NLogLogger(global::NLog.LogManager.GetLogger(type.FullName)))),
                typeof(ILogManager));
    }

    public sealed class NLogLogger : ILogger
    {
        readonly global::NLog.Logger logger;

        public NLogLogger(global::NLog.Logger logger) => this.logger = logger;

        public LogLevel Level =>
            logger.IsDebugEnabled ? LogLevel.Debug : logger.IsInfoEnabled ? LogLevel.Info : logger.IsWarnEnabled ? LogLevel.Warn :
            logger.IsErrorEnabled ? LogLevel.Error : LogLevel.Fatal;

        static global::NLog.LogLevel ToNLog(LogLevel level) => level switch
        {
            LogLevel.Debug => global::NLog.LogLevel.Debug,
            LogLevel.Info => global::NLog.LogLevel.Info,
            LogLevel.Warn => global::NLog.LogLevel.Warn,
            LogLevel.Error => global::NLog.LogLevel.Error,
            _ => global::NLog.LogLevel.Fatal,
        };

        public void Write([Localizable(false)] string message, LogLevel logLevel) => logger.Log(ToNLog(logLevel), message);
        public void Write(Exception exception, [Localizable(false)] string message, LogLevel logLevel) => logger.Log(ToNLog(logLevel), exception, message);
        public void Write([Localizable(false)] string message, [Localizable(false)] Type type, LogLevel logLevel) => logger.Log(ToNLog(logLevel), message);
        public void Write(Exception exception, [Localizable(false)] string message, [Localizable(false)] Type type, LogLevel logLevel) => logger.Log(ToNLog(logLevel), exception, message);
    }
}
