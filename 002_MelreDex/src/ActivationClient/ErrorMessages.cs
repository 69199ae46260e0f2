/*
 * Turns a packed integer status code into user-facing text: the bits above the low 24 pick a
 * module, and the low 24 bits pick a code within it. The module selects a base message from the
 * global table. A module-specific table, when it has an entry for that module and code, adds a
 * second line of detail. Otherwise the raw status code is appended instead.
 */
using System;
using System.Collections.Generic;

namespace ActivationClient
{
	public class ErrorMessages
	{
		private const string unknownError = "Unknown error occurred";
		private static Dictionary<int, string> globalErrors;
		private static Dictionary<int, Dictionary<int, string>> moduleErrors;
		
		static ErrorMessages() 
		{
			// Keys here are module numbers, matched against the status code shifted right by 24.
			globalErrors = new Dictionary<int, string>
			{
				{0, "Success"},
				{1, "No network connection detected." + Environment.NewLine + "Please check your network connection and try again."},
				{2, "Unable to locate the account server." + Environment.NewLine + "This may be temporary. Please try again in a few minutes."},
				{3, "The Internet connection is too slow to continue." + Environment.NewLine + "Please check your connection and try again."},
				{4, "Timeout reached. No response from the account server." + Environment.NewLine + "This may be temporary. Please try again in a few minutes."},
				{5, "The account size limit for the current time period has been reached." + Environment.NewLine + "Please try again in a few minutes."},
				{6, "Error connecting to the account server." + Environment.NewLine + "This may be temporary. Please try again in a few minutes."},
				{7, "Unknown Error [7]" + Environment.NewLine + "Please try again in a few minutes."},
				{8, "Connection Error." + Environment.NewLine + "This may be temporary. Please try again in a few minutes."},
				{9, "Unable to proccess current request [9]" + Environment.NewLine + "Please try again in a few minutes."},
				{20, "Attempts Exhausted." + Environment.NewLine + "Unable to connect to the service."},
			};
			// Only module 6 has detail entries; its keys are the low 24-bit codes.
			moduleErrors = new Dictionary<int, Dictionary<int, string>>
			{
				{6, new Dictionary<int, string>
					{
						{1, "Unable to verify the support.example site certificate."},
						{2, "Account not found." + Environment.NewLine + "Please verify your account information and try again."},
						{3, "This account is temporarily suspended." + Environment.NewLine + "Please contact support desk."},
						{4, "You must finish account verification before continuing." + Environment.NewLine + "Please check your email for a message containing the URL to verify your account information."},
						{5, "You must agree to the privacy policy before continuing." + Environment.NewLine + "Please delete this account and create a new one to accept the privacy policy."},
						{6, "Your subscription has expired." + Environment.NewLine + "Visit https://shop.example and renew your subscription to continue using this account."},
						{7, "This account has not been activated yet." + Environment.NewLine + "Please verify your account using the information provided in an email sent when you registered."},
					}
				},
			};
		}

		public static string GetErrorMessage(int statusCode)
		{
			// Example: 0x06000002 gives module 6 and code 2. This produces the connection-error
			// text followed, on a new line, by the account-not-found text.
			int module = statusCode >> 24;
			int code = statusCode & 0xFFFFFF;
			
			string result;
			// A module with no global entry still yields a message, which starts with the generic
			// unknown-error text.
			if (!globalErrors.TryGetValue(module, out result))
				result = unknownError;
		
			Dictionary<int, string> moduleErrorSet;
			string errorMessage;
			if (moduleErrors.TryGetValue(module, out moduleErrorSet) && moduleErrorSet.TryGetValue(code, out errorMessage))
				result = string.Format("{0}\n{1}", result, errorMessage);
			else
				result = string.Format("{0}\n{1}", result, statusCode);
			
 			return result;
		}
	}
}
