/*
 * Holds only string constants naming settings. Each value repeats its identifier in mixed case,
 * except ABDS_LICENSED, whose value keeps the underscore. The groups cover the SMTP connection,
 * the sender address and display name for alerts, reports and admin notices, admin message
 * options, subdomain names and subjects, time zone and setup state, and weekly and monthly summary
 * mail. The class has no instance state.
 */
using System.Xml.Serialization;



namespace NetworkDetectiveHelper.Util.Appliance
{
    public class DetectorParameters
    {

        /// <summary>
        /// Connection settings for a custom mail server, including login credentials.
        /// </summary>
        public const string USE_CUSTOM_SMTP = "UseCustomSmtp";
        public const string SMTP_ADDRESS = "SmtpAddress";
        public const string SMTP_PORT = "SmtpPort";
        public const string SMTP_SECURITY = "SmtpSecurity";
        public const string SMTP_USERNAME = "SmtpUsername";
        public const string SMTP_PASSWORD = "SmtpPassword";

        /// <summary>
        /// Each kind of outgoing mail has its own sender address and display name.
        /// </summary>
        public const string SMTP_ALERT_FROM = "SmtpAlertFrom";
        public const string SMTP_ALERT_FROM_DISPLAY_NAME = "SmtpAlertFromDisplayName";

        public const string SMTP_REPORT_FROM = "SmtpReportFrom";
        public const string SMTP_REPORT_FROM_DISPLAY_NAME = "SmtpReportFromDisplayName";

        public const string SMTP_ADMIN_NOTICE_FROM = "SmtpAdminNoticeFrom";
        public const string SMTP_ADMIN_NOTICE_FROM_DISPLAY_NAME = "SmtpAdminNoticeFromDisplayName";

        /// <summary>
        /// Settings whose names match the AdminMessageMetaInfo fields and the AdminMessageAlerts
        /// enum, plus a run-log option.
        /// </summary>
        public const string ADMIN_MESSAGE_RECIPIENTS = "AdminMessageRecipients";
        public const string ADMIN_MESSAGE_SUBJECT = "AdminMessageSubject";
        public const string ADMIN_MESSAGE_ALERTS = "AdminMessageAlerts";
        public const string ADMIN_OPTION_INCLUDE_RUN_LOG = "AdminMessageIncludeRunLog";

        public const string SUBDOMAIN = "Subdomain";
        public const string SUBDOMAIN_STAGING = "SubdomainStaging";
        public const string END_USER_SUBJECT = "EndUserSubject";
        public const string TECH_INVESTIGATE_SUBJECT = "TechInvestigateSubject";
        public const string TECH_IGNORE_SUBJECT = "TechIgnoreSubject";

        public const string TIME_ZONE_ID = "TimeZoneId";
        public const string SDS_VERSION_2 = "SdsVersion2";
        public const string WIZARD_SETUP_STEP = "WizardSetupStep";


        /// <summary>
        /// The weekly and monthly summaries each have a recipients, a subject and an enabled
        /// setting, with matching names.
        /// </summary>
        public const string WEEKLY_SUMMARY_RECIPIENTS = "WeeklySummaryRecipients";
        public const string WEEKLY_SUMMARY_SUBJECT = "WeeklySummarySubject";
        public const string WEEKLY_SUMMARY_ENABLED = "WeeklySummaryEnabled";

            
        public const string MONTHLY_SUMMARY_RECIPIENTS = "MonthlySummaryRecipients";
        public const string MONTHLY_SUMMARY_SUBJECT = "MonthlySummarySubject";
        public const string MONTHLY_SUMMARY_ENABLED = "MonthlySummaryEnabled";

        public const string ABDS_LICENSED = "ABDS_Licensed";



        public DetectorParameters()
        {

        }
    }
}
