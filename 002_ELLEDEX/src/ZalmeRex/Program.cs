/*
 * Console entry point that runs one wall client for one appliance. It reads credentials as JSON
 * from the command line, fetches the local composition from the core service, builds and posts the
 * wall config, and keeps the wall client running. Two nested retry loops wait _timeOutMS between
 * attempts and stop only when the wall client reports that a restart is not wanted. Shared state
 * lives in public static fields read by the other classes. CloseApp stops the client, deletes any
 * API session and sets the exit code.
 */
using System;
using System.IO;
using System.Threading;
using ELLEDEX.COMMON;
using ELLEDEX.SDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalmeRex {
	class Program {
		private const int DEBUG_NX_API = 1;
		/// <summary>
		/// Exit code passed to Environment.Exit when an instance for this appliance already exists.
		/// </summary>
		private const int STATUS_CONTROL_C_EXIT = -1073741510;

		private static int _timeOutMS = 5000;
		private static int _exitCode = 0;
		public static NxWallClient _wallClient = null;
		public static string _nx_rtsp = "RTSP";
		private static string _api_token = null;
		public static string _startTimeDefault = "";
		public static string _coreAddress = "http://127.0.0.1:";

		public static MM_COMPOSITION _mmComposition = null;
		public static MM_APPLIANCE _mmAppliance = null;
		/// <summary>
		/// Cleared only by a removeVideowall transaction; NxWallClient.StopReceivingNotificaitions
		/// returns it to decide whether Main retries.
		/// </summary>
		public static bool _restart = true;
		public static MM_CREDENTIALS _cred = null;

		/// <summary>
		/// Held in a static field so the registered delegate stays reachable for the life of the
		/// process.
		/// </summary>
		private static MMInterop.ConsoleEventDelegate _closeHandler;
		/// <summary>
		/// Only close and shutdown events run cleanup; returning false leaves each event to the
		/// next handler.
		/// </summary>
		private static bool ConsoleEventCallback(int eventType) {
			if (eventType == MMInterop.CTRL_CLOSE_EVENT || eventType == MMInterop.CTRL_SHUTDOWN_EVENT) {
				CloseApp();
			}
			return false;
		}

		/// <summary>
		/// Works with no client or no token; Main returns its result as the process exit code.
		/// </summary>
		static int CloseApp() {
			if (_wallClient != null) {
				_wallClient.StopReceivingNotificaitions();
			}
			if (_api_token != null) {
				string uri = "https://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS + "//rest/v1/login/sessions/" + _api_token;
				MMWebReq.Delete("application/json; charset=utf-8", uri, MMIPHelper.DecodeBase64(_cred.MM_CRD_USER_NAME), MMIPHelper.DecodeBase64(_cred.MM_CRD_PASSWORD), _api_token);
			}
			Environment.ExitCode = _exitCode;
			return _exitCode;
		}

		/// <summary>
		/// Returns null when no token was ever obtained, when the session lookup comes back empty,
		/// or on any exception. Only NX_POST_Wall_Config sets the first token, on servers of major
		/// version 5 or later. When the session has expired it logs in again and returns the new
		/// token, or the old one if that login returns nothing.
		/// </summary>
		public static string GetAPIToken() {
			if (_api_token != null) {
				try {
					string uri = "https://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS + "/rest/v1/login/sessions/" + _api_token;
					var response = MMWebReq.Get_s("application/json; charset=utf-8", uri, null, null, null);
					if (string.IsNullOrEmpty(response)) {
						return null;
					}
					var jsonOut = JObject.Parse(response);
					// An expiresInS of 0 triggers a new login; 3600 keeps the current token.
					if ((int)jsonOut["expiresInS"] < 1) {
						RootSessionRequest postData = new RootSessionRequest();
						postData.username = MMIPHelper.DecodeBase64(_cred.MM_CRD_USER_NAME);
						postData.password = MMIPHelper.DecodeBase64(_cred.MM_CRD_PASSWORD);
						postData.setCookie = true;

						uri = "https://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS + "/rest/v1/login/sessions";
						response = MMWebReq.Post(JsonConvert.SerializeObject(postData), "application/json; charset=utf-8", uri, MMIPHelper.DecodeBase64(_cred.MM_CRD_USER_NAME), MMIPHelper.DecodeBase64(_cred.MM_CRD_PASSWORD), null);
						if (!string.IsNullOrEmpty(response)) {
							var jsonResponse = JsonConvert.DeserializeObject<RootSessionAck>(response);
							_api_token = jsonResponse.token;
						}
					}
					return _api_token;
				} catch (Exception) {
				}
			}
			return null;
		}

		static int Main(string[] args) {
			Console.Title = "ZalmeRex";
			_closeHandler += ConsoleEventCallback;
			MMInterop.SetConsoleCtrlHandler(_closeHandler, true);

			// The credentials JSON comes as the arguments (the launcher escapes its quotes).
			var cmdLine = string.Join(" ", args);
			try {
				// Any deserialization exception shows the console, logs the input and exits with
				// code 666 after cleanup.
				_cred = JsonConvert.DeserializeObject<MM_CREDENTIALS>(cmdLine);
			} catch {
				MMInterop.ShowConsoleWindow(MMInterop.SW_SHOW);
				MMDebug.ConsoleWriteLine(string.Format("Invalid command line: {0}", cmdLine));
				_exitCode = 666;
				return CloseApp();
			}
			// LantaTec starts one client per appliance.
			if (MMDebug.ExistingInstance(_cred.MM_CRD_FRIENDLY_NAME)) {
				Environment.Exit(STATUS_CONTROL_C_EXIT);
			}
			_coreAddress = _coreAddress + _cred.MM_ROW_ID.ToString();

			MMDebug.Init("ZalmeRex", 960, 540, _cred.MM_CRD_ACCESS_GROUP, _cred.MM_CRD_PORT_STREAMING, true);

			// ENSURE DEFAULT FOLDER CONTAINS NECESARRY DEPENDENCIES
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

			bool ok_to_retry = true;

			// The outer loop retries from the composition fetch after any failure or exception;
			// only StopReceivingNotificaitions can set ok_to_retry to false.
			while (ok_to_retry) {
				try {
					if (MMmvx.LocalComposition(_coreAddress, _cred.MM_CRD_INT_1, ref _mmComposition) == 0) {
						// get our appliance from the composition and build its wall config
						nxVideowall nxWall = null;
						foreach (var appliance in _mmComposition.mmApplianceList) {
							// If no appliance id matches, nxWall stays null and the outer loop
							// retries after the delay.
							if (appliance.mmApplianceID == _cred.MM_CRD_FRIENDLY_NAME) {
								_mmAppliance = appliance;
								nxWall = NxReportConfig.GetNxWallConfig(_mmAppliance);
								break;
							}
						}

						if (nxWall != null) {
							// create our nx desktop gdi composition
							NxDesktop nxDesktop = new NxDesktop(0, _startTimeDefault, nxWall);

							// determine the number of regions for nx client threads
							int regionCount = _mmAppliance.mmRegionList.Count;
							// Testing bit 8: flags 9 (binary 1001) give zero screen clients, while
							// flags 5 keep one per region.
							if ((_cred.MM_CRD_FLAGS & 8) == 8) {
								regionCount = 0; // zero transparency mode
							}

							// establish communications for nx transactions
							_wallClient = new NxWallClient(nxDesktop, regionCount);

							// POST the wall config to NX
							do {
								if (NX_POST_Wall_Config(JsonConvert.SerializeObject(nxWall, Newtonsoft.Json.Formatting.None))) {
									// spawn threads for all transparency tiles
									_wallClient.StartReceivingNotifications();
									// Polled every 5 s; IsActive turns false once the reader
									// thread ends for any reason.
									while (_wallClient.IsActive()) {
										Thread.Sleep(5000);
									}
									ok_to_retry = _wallClient.StopReceivingNotificaitions();
								}
								if (ok_to_retry) {
									MMDebug.ConsoleWriteLine("Error, failed to connect to nvr server");
									Console.BackgroundColor = ConsoleColor.DarkMagenta;
									MMDebug.ConsoleWriteLine(string.Format("Inner Reconnect Delay {0} ms", _timeOutMS));
									Console.ResetColor();
									// RESPONSE IS NULL - RETRY AFTER A DELAY
									Thread.Sleep(_timeOutMS);
								}
							} while (ok_to_retry);
						} else {
							MMDebug.ConsoleWriteLine("Error, failed to find appliance in composition");
						}
					} else {
						MMDebug.ConsoleWriteLine("Error, failed to connect to core server");
					}
				} catch (Exception ex) {
					Console.BackgroundColor = ConsoleColor.DarkMagenta;
					MMDebug.ConsoleWriteLine("Startup Exception Caught: {0}", ex);
					Console.ResetColor();
				}
				if (ok_to_retry) {
					Console.BackgroundColor = ConsoleColor.DarkMagenta;
					MMDebug.ConsoleWriteLine(string.Format("Outer Restart Delay {0} ms", _timeOutMS));
					Console.ResetColor();
					Thread.Sleep(_timeOutMS);
				}
			}

			return CloseApp();
		}

		/// <summary>
		/// On servers of major version 5 or later it logs in first and stores the token. That token
		/// is sent with the post and later chooses the wall client's socket endpoint. Older servers
		/// post with the token left from any earlier login, or null. Any non-empty response counts
		/// as success and an empty one as failure.
		/// </summary>
		static bool NX_POST_Wall_Config(string postData) {
			string response;
			string uri;

			int majorVersion = nxFunc.nxGetMajorVersion(_cred.MM_CRD_IPV4_ADDRESS, _cred.MM_CRD_PORT_ACCESS);
			if (majorVersion >= 5) {
				RootSessionRequest sessionRequest = new RootSessionRequest();
				sessionRequest.username = MMIPHelper.DecodeBase64(_cred.MM_CRD_USER_NAME);
				sessionRequest.password = MMIPHelper.DecodeBase64(_cred.MM_CRD_PASSWORD);
				sessionRequest.setCookie = true;
				uri = "https://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS + "/rest/v1/login/sessions";
				response = MMWebReq.Post(JsonConvert.SerializeObject(sessionRequest), "application/json; charset=utf-8", uri, MMIPHelper.DecodeBase64(_cred.MM_CRD_USER_NAME), MMIPHelper.DecodeBase64(_cred.MM_CRD_PASSWORD), null);
				// A failed login leaves _api_token unchanged.
				if (!string.IsNullOrEmpty(response)) {
					var jsonResponse = JsonConvert.DeserializeObject<RootSessionAck>(response);
					_api_token = jsonResponse.token;

				}
			}

			uri = "https://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS + "/ec2/saveVideowall";
			response = MMWebReq.Post(postData, "application/json; charset=utf-8", uri, MMIPHelper.DecodeBase64(_cred.MM_CRD_USER_NAME), MMIPHelper.DecodeBase64(_cred.MM_CRD_PASSWORD), _api_token);
			if (!string.IsNullOrEmpty(response)) {
				MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, string.Format("NX_POST_Wall_Config: v{0} {1} returned: ", majorVersion, uri) + response);
				return true;
			}
			MMDebug.ConsoleWriteLine(string.Format("RESET: NX_POST_Wall_Config:  v{0} {1}", majorVersion, uri));
			return false;
		}
	}
}
