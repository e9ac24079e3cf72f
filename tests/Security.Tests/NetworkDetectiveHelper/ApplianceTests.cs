/*
 * Unit tests for appliance settings types that touch no files or services. They cover the
 * admin-message metadata round trip through bytes and how its alert is named. They check how
 * DailyAlert converts between alert or policy lists and the flag and list forms it serializes.
 * They also test how IgnoreAlert chooses an alert type and which fields ColumnMatch equality uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using NetworkDetectiveHelper.Util.Appliance;
using NetworkDetectiveHelper.Util.Appliance.DetectorPolicies;
using Xunit;

namespace Security.Tests.NetworkDetectiveHelper
{
	public class ApplianceTests
	{
		[Fact]
		public void AdminMessageMetaInfoRoundTripsThroughBytes()
		{
			var info = new AdminMessageMetaInfo
			{
				MessageAlert = AdminMessageAlerts.FailedScans | AdminMessageAlerts.EmailNotificationError,
				Recipients = "admin@example.com",
				Subject = "Scan <1>",
				TimeSent = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc),
				SentError = ""
			};
			// The metadata goes to bytes and back; the angle brackets in the subject must come
			// back unchanged.
			var back = AdminMessageMetaInfo.BytesToMetaInfo(AdminMessageMetaInfo.MetaInfoToBytes(info));
			Assert.Equal(info.MessageAlert, back.MessageAlert);
			Assert.Equal("Scan <1>", back.Subject);
			Assert.Equal("admin@example.com", back.Recipients);
			// TimeSent is compared after ToUniversalTime, so the check holds whether it comes back
			// as UTC or as local time.
			Assert.Equal(info.TimeSent, back.TimeSent.ToUniversalTime());
			// A truncated document gives null rather than throwing.
			Assert.Null(AdminMessageMetaInfo.BytesToMetaInfo(Encoding.UTF8.GetBytes("<AdminMessageMetaInfo")));
		}

		/// <summary>
		/// Where several flags are set, the failure or notification-error name wins over Scan
		/// Complete, and zero gives the generic Admin Message.
		/// </summary>
		[Theory]
		[InlineData(AdminMessageAlerts.ScanCompletion | AdminMessageAlerts.FailedScans, "Scan Failed")]
		[InlineData(AdminMessageAlerts.ScanCompletion | AdminMessageAlerts.EmailNotificationError, "Notification Error")]
		[InlineData(AdminMessageAlerts.ScanCompletion, "Scan Complete")]
		[InlineData((AdminMessageAlerts)0, "Admin Message")]
		public void GetMessageAlertNamesTheFirstFlagSet(AdminMessageAlerts alerts, string expected)
		{
			Assert.Equal(expected, new AdminMessageMetaInfo { MessageAlert = alerts }.GetMessageAlert());
		}

		[Fact]
		public void DailyAlertSelectedAlertsRoundTripThroughTheSavedXml()
		{
			var alert = new DailyAlert();
			alert.SetSelectedAlerts(new List<AlertType> { AlertType.MissingCriticalPatch, AlertType.UnauthorizedDevice, AlertType.NewLocalAdministrator });
			// MissingCriticalPatch has no PlusBulletin flag here, so Bulletins holds only the
			// other two, yet all three must come back after XML serialization.
			Assert.Equal(PlusBulletin.UnauthorizedDevice | PlusBulletin.NewLocalAdministrator, alert.Bulletins);

			var serializer = new XmlSerializer(typeof(DailyAlert));
			var stream = new MemoryStream();
			serializer.Serialize(stream, alert);
			stream.Position = 0;
			var back = (DailyAlert)serializer.Deserialize(stream);
			Assert.Equal(new List<AlertType> { AlertType.MissingCriticalPatch, AlertType.UnauthorizedDevice, AlertType.NewLocalAdministrator }, back.GetSelectedAlerts());

			// Settings saved before SelectedAlerts existed carry only the flags.
			var old = new DailyAlert { Bulletins = PlusBulletin.NewDomainUser | PlusBulletin.UnauthorizedDevice };
			// Flags convert back in a fixed order, not the order they were set in:
			// UnauthorizedDevice comes before NewDomainUser.
			Assert.Equal(new List<AlertType> { AlertType.UnauthorizedDevice, AlertType.NewDomainUser }, old.GetSelectedAlerts());
		}

		[Fact]
		public void DailyAlertAppliedPoliciesRoundTrip()
		{
			var alert = new DailyAlert();
			alert.SetAppliedPolicies(new List<DetectorPolicyTypeEx> { DetectorPolicyTypeEx.StrictlyControlChangesToGpo, DetectorPolicyTypeEx.OnlyConnectToAuthorizedPrinters });
			// Only the policy that has a DetectorPolicyType counterpart appears in
			// AppliedPolicies. GetAppliedPolicies returns both, with printers first.
			Assert.Equal(new List<DetectorPolicyType> { DetectorPolicyType.OnlyConnectToAuthorizedPrinters }, alert.AppliedPolicies);
			Assert.Equal(new List<DetectorPolicyTypeEx> { DetectorPolicyTypeEx.OnlyConnectToAuthorizedPrinters, DetectorPolicyTypeEx.StrictlyControlChangesToGpo }, alert.GetAppliedPolicies());
		}

		[Fact]
		public void IgnoreAlertPrefersTheExNameAndFallsBackToTheFlag()
		{
			Assert.Equal(AlertType.MissingCriticalPatch, new IgnoreAlert { AlertType = PlusBulletin.NewDomainUser, AlertTypeEx = "MissingCriticalPatch" }.GetAlertType());
			// An AlertTypeEx that names no AlertType falls back to the flag, and two flags set at
			// once give None.
			Assert.Equal(AlertType.NewDomainUser, new IgnoreAlert { AlertType = PlusBulletin.NewDomainUser, AlertTypeEx = "Retired" }.GetAlertType());
			Assert.Equal(AlertType.None, new IgnoreAlert { AlertType = PlusBulletin.NewDomainUser | PlusBulletin.UnauthorizedDevice }.GetAlertType());
		}

		[Fact]
		public void EqualColumnMatchesAreKeptOnceInAHashSet()
		{
			var set = new HashSet<ColumnMatch>
			{
				new ColumnMatch { TableName = "t", DatabaseColumnName = "c", MatchValue = "v", UIColumnName = "A" },
				new ColumnMatch { TableName = "t", DatabaseColumnName = "c", MatchValue = "v", UIColumnName = "B" },
				new ColumnMatch { TableName = "t", DatabaseColumnName = "c", MatchValue = "w" }
			};
			// UIColumnName takes no part in equality or hashing, so the first two entries collapse
			// into one.
			Assert.Equal(2, set.Count);
		}
	}
}
