// Stand-in for the PlayFab SDK's errors: PlayFabError and PlayFabErrorCode (the codes that the scripts name and the stand-in answers with).
using System.Collections.Generic;
using System.Text;

namespace PlayFab
{
	/// <summary>
	/// Only a few of PlayFab's error codes exist in this stub; the SDK's enum defines many more.
	/// </summary>
	public enum PlayFabErrorCode
	{
		Unknown = 1,
		ConnectionError = 2,
		JsonParseError = 3,
		Success = 0,
		InvalidParams = 1000,
		AccountNotFound = 1001,
		AccountBanned = 1002,
		AccountAlreadyLinked = 1011,
		LinkedAccountAlreadyClaimed = 1012,
		InvalidReceipt = 1021,
		ReceiptAlreadyUsed = 1022,
		ItemNotFound = 1047,
		ItemNotOwned = 1048,
		InvalidVirtualCurrency = 1051,
		WrongVirtualCurrency = 1052,
		WrongPrice = 1053,
		NameNotAvailable = 1058,
		InsufficientFunds = 1059,
		NotAuthenticated = 1074
	}

	public class PlayFabError
	{
		public string ApiEndpoint;
		public int HttpCode;
		public string HttpStatus;
		public PlayFabErrorCode Error;
		public string ErrorMessage;
		public Dictionary<string, List<string>> ErrorDetails;
		public object CustomData;

		public override string ToString()
		{
			return GenerateErrorReport();
		}

		public string GenerateErrorReport()
		{
			StringBuilder report = new StringBuilder();
			if (ApiEndpoint != null)
				report.Append(ApiEndpoint).Append(": ");
			report.Append(ErrorMessage);
			if (ErrorDetails != null)
				foreach (KeyValuePair<string, List<string>> detail in ErrorDetails)
					foreach (string message in detail.Value)
						report.Append('\n').Append(detail.Key).Append(": ").Append(message);
			return report.ToString();
		}
	}
}
