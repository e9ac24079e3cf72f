/*
 * A serializable scan record with plain get/set properties, some backed by explicit private fields
 * and some auto-implemented. GetSoapScan copies it into the web-service proxy type of the same
 * name for sending to the service.
 */
using System;

namespace MeldeTo.MelbeTo.Common.WebService {

	/// <summary>
	/// Binary serialization covers the private fields and the compiler-generated backing fields of
	/// the auto-properties alike.
	/// </summary>
	[Serializable]
	public class Scan
	{
		private int id;

		private string accountId;

		private string guid;

		private string targets;

		private string status;

		private DateTime requestDate;

		private DateTime endDate;

		private DateTime startDate;

		private string results;

		private string emailAddress;

		private int runCount;

		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		public string AccountId
		{
			get { return accountId; }
			set { accountId = value; }
		}

		public string Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		public string Targets
		{
			get { return targets; }
			set { targets = value; }
		}

		public string Status
		{
			get { return status; }
			set { status = value; }
		}

		public DateTime RequestDate
		{
			get { return requestDate; }
			set { requestDate = value; }
		}

		public DateTime EndDate
		{
			get { return endDate; }
			set { endDate = value; }
		}

		public DateTime StartDate
		{
			get { return startDate; }
			set { startDate = value; }
		}

		public string Results
		{
			get { return results; }
			set { results = value; }
		}

		public byte[] BinaryResults
		{
			get;
			set;
		}

		public string Nmap
		{
			get;
			set;
		}

		public string EmailAddress
		{
			get { return emailAddress; }
			set { emailAddress = value; }
		}

		public int RunCount
		{
			get { return runCount; }
			set { runCount = value; }
		}

		public string Type
		{
			get;
			set;
		}

		public string ServerId
		{
			get;
			set;
		}

		public int Priority
		{
			get;
			set;
		}
		public long ResultLength
		{
			get;
			set;
		}

		/// <summary>
		/// Leaves every member at its default: 0 for numbers, null for strings and the byte array,
		/// DateTime.MinValue for the dates.
		/// </summary>
		public Scan()
		{
		}

		/// <summary>
		/// Copies every property one for one into the proxy type; BinaryResults is a reference
		/// assignment, so both objects share one array. A property added to this class must also be
		/// added here, or it never reaches the service.
		/// </summary>
		public NetworkDetectiveInspector.com.evlatro.go.Scan GetSoapScan()
		{
			NetworkDetectiveInspector.com.evlatro.go.Scan scan = new NetworkDetectiveInspector.com.evlatro.go.Scan()
			{
				AccountId = this.AccountId,
				BinaryResults = this.BinaryResults,
				EmailAddress = this.EmailAddress,
				EndDate = this.EndDate,
				Guid = this.Guid,
				Id = this.Id,
				Nmap = this.Nmap,
				Priority = this.Priority,
				RequestDate = this.RequestDate,
				ResultLength = this.ResultLength,
				Results = this.Results,
				RunCount = this.RunCount,
				ServerId = this.ServerId,
				StartDate = this.StartDate,
				Status = this.Status,
				Targets = this.Targets,
				Type = this.Type
			};
			return scan;
		}
	}
}
