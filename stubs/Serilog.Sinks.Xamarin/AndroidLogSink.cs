// Stand-in for Serilog.Sinks.Xamarin: the Android log sink, written from the app's calls
// (new LoggerConfiguration()...WriteTo.AndroidLog()). Each event is rendered with the output template and
// written through Android.Util.Log at the matching priority, tagged with its source context.
using System;
using System.IO;
using LogPriority = Android.Util.LogPriority;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;

namespace Serilog.Sinks.Xamarin
{
    public class AndroidLogSink : ILogEventSink
    {
        const string DefaultTag = "Serilog";

        readonly ITextFormatter _formatter;

        public AndroidLogSink(ITextFormatter formatter)
        {
            _formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
        }

        public void Emit(LogEvent logEvent)
        {
            using (var text = new StringWriter())
            {
                _formatter.Format(logEvent, text);
                global::Android.Util.Log.WriteLine(ToPriority(logEvent.Level), Tag(logEvent), text.ToString().TrimEnd());
            }
        }

        static string Tag(LogEvent logEvent)
        {
            if (logEvent.Properties.TryGetValue(Constants.SourceContextPropertyName, out var value)
                && value is ScalarValue scalar && scalar.Value is string context && context.Length > 0)
            {
                var dot = context.LastIndexOf('.');
                return dot >= 0 && dot < context.Length - 1 ? context.Substring(dot + 1) : context;
            }

            return DefaultTag;
        }

        static LogPriority ToPriority(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.Verbose:
                    return LogPriority.Verbose;
                case LogEventLevel.Debug:
                    return LogPriority.Debug;
                case LogEventLevel.Information:
                    return LogPriority.Info;
                case LogEventLevel.Warning:
                    return LogPriority.Warn;
                case LogEventLevel.Error:
                    return LogPriority.Error;
                default:
                    return LogPriority.Assert;
            }
        }
    }
}

namespace Serilog
{
    public static class LoggerConfigurationXamarinExtensions
    {
        const string DefaultAndroidLogOutputTemplate = "[{Level}] {Message:l}{NewLine:l}{Exception:l}";

        /// <summary>Writes the events to the Android log.</summary>
        public static LoggerConfiguration AndroidLog(this Configuration.LoggerSinkConfiguration sinkConfiguration,
            LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum,
            string outputTemplate = DefaultAndroidLogOutputTemplate,
            IFormatProvider formatProvider = null)
        {
            if (sinkConfiguration == null)
            {
                throw new ArgumentNullException(nameof(sinkConfiguration));
            }

            var formatter = new MessageTemplateTextFormatter(outputTemplate, formatProvider);
            return sinkConfiguration.Sink(new Sinks.Xamarin.AndroidLogSink(formatter), restrictedToMinimumLevel);
        }
    }
}
