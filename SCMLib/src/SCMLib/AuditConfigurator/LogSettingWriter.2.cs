using System;
using System.Collections.Generic;
using EllaVanLib.EventLogSettings;
using SCMLib.ServerSessions;
using SCMLib.Properties;

// Вспомогательный класс, используемый утилитой EventLogSettingsConfigurator
// при обнаружении неправильных настроек политик ретенции и
// установок максимальных размеров журналов событий.
// Занимается записью информации об ошибке обновления параметров в список ошибок сессии.
namespace SCMLib.AuditConfigurator
{
    public class LogSettingWriter : EventLogSettingsConfigurator.Handler
    {
        // Ссылка на объект EventLogSettingsConfigurator
        private EventLogSettingsConfigurator settings;
        // Массив ошибок сессии
        private IList<Error> errors;
        // Имя сервера
        private string serverName;

        // Конструктор принимает три параметра: объект EventLogSettingsConfigurator,
        // имя текущего проверяющегося сервера и список ошибок сессии
        public LogSettingWriter(EventLogSettingsConfigurator elsc, string serverName, IList<Error> errList)
        {
            // Инициализация локальных параметров
            settings               = elsc;
            this.serverName        = serverName;
            errors                 = errList;
        }


        public override void OnInvalidRetention(LogInfo li, UInt32 actualRetention, bool autoArchiving)
        {
            // Принудительно устанавливается ретенция для журнала
            settings.SetEventLogRetentionOK(li);
        }

        public override void OnInvalidSize(LogInfo li, ulong actualSize)
        {
            // Принудительно устанавливается максимальный размер для журнала
            settings.SetEventLogSizeOK(li, li.Size);
        }

        public override void OnInvalidState(LogInfo li)
        {
            // Принудительно устанавливается статус для журнала
            settings.SetEventLogStateOK(li);
        }

        public override void OnCheckSizeError(LogInfo li, Exception ex)
        {
            // Формируется сообщение об ошибке
            string msg = Resources.EventLogSizePolicyConfigurationFailed;

            // И записывается в список ошибок сессии
            errors.Add(new Error(SeverityLevel.Warning, serverName,
                string.Format(msg, li.LogName, ex.Message)));

            // Также пишется в лог
            Tracer.TraceFormatInfo(msg, li.LogName, ex);
        }

        public override void OnCheckRetentionError(LogInfo li, Exception ex)
        {
            // Формируется сообщение об ошибке
            string msg = Resources.EventLogRetentionPolicyConfigurationFailed;

            // И записывается в список ошибок сессии
            errors.Add(new Error(SeverityLevel.Warning, serverName,
                string.Format(msg, li.LogName, ex.Message)));

            // Также пишется в лог
            Tracer.TraceFormatInfo(msg, li.LogName, ex);
        }

        public override void OnCheckStateError(LogInfo li, Exception ex)
        {
            // Формируется сообщение об ошибке
            string msg = Resources.EventLogStateConfigurationFailed;

            // И записывается в список ошибок сессии
            errors.Add(new Error(SeverityLevel.Warning, serverName,
                string.Format(msg, li.LogName, ex.Message)));
            // Также пишется в лог
            Tracer.TraceFormatInfo(msg, li.LogName, ex);
        }
    }
}
