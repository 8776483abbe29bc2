/*
 * Keeps a web socket subscription to the server's transaction stream for this wall and applies the
 * changes it reports to the local desktop composition and the appliance model. The constructor
 * creates one screen client per region, and all of them share this client's lock.
 * StartReceivingNotifications launches a reader thread and the screen clients. The thread polls
 * every three seconds until the socket dies, a screen client goes inactive or the flag is cleared.
 * Messages are dispatched by their tran.command under the shared lock, so handling and socket
 * teardown never overlap. StopReceivingNotificaitions stops everything, waits for the thread and
 * tells the caller whether to restart.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ELLEDEX.COMMON;
using WebSocketSharp;

namespace ZalmeRex {
	internal class NxWallClient {
		/// <summary>
		/// Passed as the debug level to every ConsoleWriteLineDbg call in this class.
		/// </summary>
		private const int DEBUG_NX_API = 1;

		private NxDesktop _NxDesktopClass = null;
		private string _RuntimeId = null;
		private System.Threading.Thread _TransactionsThread = null;
		/// <summary>
		/// Read and cleared without a lock by the reader thread, the message handler and outside
		/// callers; setting it false is how every path asks the reader loop to end.
		/// </summary>
		private bool _ReceiveSocketEvents = false;
		/// <summary>
		/// Handed to every NxScreenClient, so this class's message handling and the screen clients
		/// serialize on one monitor.
		/// </summary>
		private readonly object _SyncLock = null;
		private int _regionCount = 0;
		private NxScreenClient[] _ScreenClient = null;

		public NxWallClient(NxDesktop nxDesktop, int regionCount) {
			_NxDesktopClass = nxDesktop;
			_RuntimeId = MakeUuid();
			_ReceiveSocketEvents = false;
			_SyncLock = new object();
			_regionCount = regionCount;
			// With zero regions, _ScreenClient stays null; every loop over _regionCount then runs
			// zero times and never touches it.
			if (_regionCount > 0) {
				_ScreenClient = new NxScreenClient[_regionCount];
				for (int i_region = 0; i_region < _regionCount; i_region++) {
					_ScreenClient[i_region] = new NxScreenClient(_NxDesktopClass, i_region, _SyncLock);
				}
			}
		}

		private string MakeUuid() {
			return "{" + Guid.NewGuid() + "}";
		}

		private Uri MakeUri(string path, string query, string scheme) {
			return new UriBuilder {
				Port = Program._cred.MM_CRD_PORT_ACCESS,
				Scheme = scheme,
				Host = Program._cred.MM_CRD_IPV4_ADDRESS,
				Path = path,
				Query = query
			}.Uri;
		}

		/// <summary>
		/// Expects a JSON object shaped {"tran":{"command":...}} and returns "unknown" when there
		/// is no "tran" key; non-object content or a missing command throws, and HandleMessageCore
		/// catches and logs that.
		/// </summary>
		public static string readTransaction(string content) {
			JToken tran = JObject.Parse(content)["tran"];
			if (tran != null) {
				return tran["command"].ToString();
			} else {
				return "unknown";
			}
		}

		/// <summary>
		/// Binary frames are decoded as UTF-8, so both frame kinds reach the same parser; frames
		/// that are neither are ignored.
		/// </summary>
		private void HandleMessage(object sender, MessageEventArgs e) {
			if (e.IsText) {
				HandleMessageCore(e.Data);
			} else if (e.IsBinary) {
				HandleMessageCore(Encoding.UTF8.GetString(e.RawData));
			}
		}

		/// <summary>
		/// Each recognised command returns after its branch; unrecognised commands fall through and
		/// are dropped. Holding _SyncLock for the whole dispatch stops it from running while the
		/// reader thread detaches handlers and closes the socket.
		/// </summary>
		private void HandleMessageCore(string content) {
			lock (_SyncLock) {

				try {
					string command = readTransaction(content);
					MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.DarkCyan, "Wall " + command);

					// Control transactions are accepted and ignored.
					if (string.Equals(command, "videowallControl", StringComparison.OrdinalIgnoreCase)) {
						return;
					}

					if (string.Equals(command, "saveVideowall", StringComparison.OrdinalIgnoreCase)) {
						var tran = Newtonsoft.Json.JsonConvert.DeserializeObject<nxSaveVideoWall>(content);
						bool update = false;
						// Changes apply only when the transaction's wall id equals our appliance
						// id in braces, compared ignoring case.
						if (string.Equals(tran.tran.videowall.id, "{" + Program._mmAppliance.mmApplianceID + "}", StringComparison.OrdinalIgnoreCase)) {
							if (!string.Equals(Program._mmAppliance.mmApplianceLabel, tran.tran.videowall.name)) {
								Program._mmAppliance.mmApplianceLabel = tran.tran.videowall.name;
								MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "\t>> " + Program._mmAppliance.mmApplianceLabel);
								update = true;
							}
							foreach (var item in tran.tran.videowall.items) {
								foreach (var region in Program._mmAppliance.mmRegionList) {
									// An item matches a region by braced region id, and the break
									// stops at the first region it renames; a matching region
									// whose label is unchanged does not stop the search.
									if (string.Equals(item.guid, "{" + region.mmRegionID + "}", StringComparison.OrdinalIgnoreCase) && !string.Equals(region.mmRegionLabel, item.name)) {
										region.mmRegionLabel = item.name;
										MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "\t>> " + region.mmRegionLabel);
										update = true;
										break;
									}
								}
							}

							// The core service is notified once, after all renames, with the whole
							// appliance serialized as the result.
							if (update) {
								MM_MESSAGE mm_message = new MM_MESSAGE();
								mm_message.mmStatus = (int)MM_EVENT_ID.MM_APPLIANCE_RENAME;
								mm_message.mmMessage = Program._mmAppliance.mmApplianceID;
								mm_message.mmResult = JsonConvert.SerializeObject(Program._mmAppliance);
								MMmvx.ApplianceBridgeNonBlocking(mm_message, Program._coreAddress, Program._cred.MM_CRD_INT_1);
							}

							// The layout is reopened and every region reviewed on each save of our
							// wall, even when nothing was renamed.
							_NxDesktopClass.OpenLayout(tran.tran.videowall);
							_NxDesktopClass.ReviewAllRegions(false);
							// autorun only changes what is logged here.
							if (tran.tran.videowall.autorun) {
								MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "\t\t>>>> launch on startup");
							} else {
								MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "\t\t>>>> DO NOT launch on startup");
							}
						} else {
							MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "\t>> transaction recieved for WallGuid other than us");
						}

						return;
					}

					if (string.Equals(command, "removeVideowall", StringComparison.OrdinalIgnoreCase)) {
						var tran = Newtonsoft.Json.JsonConvert.DeserializeObject<nxRemoveVideoWall>(content);
						if (string.Equals(tran.tran.id.id, "{" + Program._mmAppliance.mmApplianceID + "}", StringComparison.OrdinalIgnoreCase)) {
							// Clearing _restart makes StopReceivingNotificaitions return false,
							// which ends Main's retry loops; clearing the flag lets the reader
							// loop exit and close the socket.
							Program._restart = false;
							_ReceiveSocketEvents = false; // GRACEFUL CLOSE!
						} else {
							MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "\t>> transaction recieved for WallGuid other than us");
						}

						return;
					}

					if (string.Equals(command, "saveLayout", StringComparison.OrdinalIgnoreCase)) {
						var tran = Newtonsoft.Json.JsonConvert.DeserializeObject<nxSaveLayout>(content);
						// Messages that lack the root, tran or layout are ignored.
						if (tran != null && tran.tran != null && tran.tran.layout != null) {
							MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "\t>> Layout uuid {0} sequence {1}", tran.tran.layout.id, tran.tran.persistentInfo.sequence);
							_NxDesktopClass.UpdateLayout(tran.tran.layout);
							_NxDesktopClass.DCReviewRegion(tran.tran.layout);
						}
						return;
					}

					if (string.Equals(command, "removeLayout", StringComparison.OrdinalIgnoreCase)) {
						var tran = Newtonsoft.Json.JsonConvert.DeserializeObject<RemoveLayout>(content);
						if (tran != null && tran.tran != null && tran.tran.layoutid != null) {
							MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "\t>> Layout uuid {0} sequence {1}", tran.tran.layoutid.id, tran.tran.persistentInfo.sequence);
							_NxDesktopClass.RemoveLayout(tran.tran.layoutid.id);
						}
						return;
					}

					if (string.Equals(command, "getFullInfo", StringComparison.OrdinalIgnoreCase)) {
						var tran = Newtonsoft.Json.JsonConvert.DeserializeObject<nxSaveFullInfo>(content);
						_NxDesktopClass.UpdateFullInfo(tran.tran._params);
						return;
					}

					if (string.Equals(command, "saveWebPage", StringComparison.OrdinalIgnoreCase)) {
						var tran = Newtonsoft.Json.JsonConvert.DeserializeObject<nxUpdateWebPage>(content);
						if (tran != null && tran.tran != null && tran.tran.webpage != null) {
							_NxDesktopClass.UpdateWebpage(tran.tran.webpage);
						}
						return;
					}

					if (string.Equals(command, "removeWebPage", StringComparison.OrdinalIgnoreCase)) {
						var tran = Newtonsoft.Json.JsonConvert.DeserializeObject<nxRemoveWebPage>(content);
						if (tran != null && tran.tran != null && tran.tran.webid != null) {
							_NxDesktopClass.RemoveWebpage(tran.tran.webid);
						}
						return;
					}

					if (string.Equals(command, "saveCameraUserAttributes", StringComparison.OrdinalIgnoreCase)) {
						var tran = Newtonsoft.Json.JsonConvert.DeserializeObject<nxRootCamAttribtes310>(content);
						// Regions are force-refreshed only when the camera helper reports a
						// change; setResourceParam and saveCamera below follow the same pattern.
						if (NxCamera.UpdateAttribute(tran.tran.attributes)) {
							_NxDesktopClass.ReviewAllRegions(true); // force refresh region
						}
						return;
					}

					if (string.Equals(command, "setResourceParam", StringComparison.OrdinalIgnoreCase)) {
						var tran = Newtonsoft.Json.JsonConvert.DeserializeObject<nxRootTransSetResource>(content);
						if (NxCamera.UpdateProperty(tran.tran.property)) {
							_NxDesktopClass.ReviewAllRegions(true); // force refresh region
						}
						return;
					}

					if (string.Equals(command, "saveCamera", StringComparison.OrdinalIgnoreCase)) {
						var tran = Newtonsoft.Json.JsonConvert.DeserializeObject<nxRootCamera>(content);
						if (NxCamera.UpdateCamera(tran.tran.camera)) {
							_NxDesktopClass.ReviewAllRegions(true); // force refresh region
						}
						return;
					}

					if (string.Equals(command, "saveUser", StringComparison.OrdinalIgnoreCase)) {
						MMDebug.ConsoleWriteLine(content);
						return;
					}


				} catch (WebException wex) {
					MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "HandleMessage WebException raised!");
					MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "\n{0}", wex.Message);
					MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "\n{0}", wex.Status);
					MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, wex.ToString());

				} catch (Exception ex) {
					MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "HandleMessage Exception raised!");
					MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "Source : " + ex.Source);
					MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "Message : " + ex.Message);
					MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, ex.ToString());
				}
			}
		}

		private void HandleClose(object sender, CloseEventArgs e) {
			MMDebug.ConsoleWriteLine("Wall Connection HandleClose: {0} {1}", e.Reason, e.Code);
		}

		private void HandleError(object sender, ErrorEventArgs e) {
			MMDebug.ConsoleWriteLine("Wall Connection HandleError: {0} {1}", e.Exception, e.Message);
		}
		/// <summary>
		/// With a session token it connects to the transaction bus using a bearer header, and
		/// without one to the message bus with a wall id header. It then connects and polls until
		/// told to stop. It stops the screen clients before it detaches the handlers and closes the
		/// socket.
		/// </summary>
		private void ThreadWebSocketReader() {
			try {
				string nxToken = Program.GetAPIToken();
				Dictionary<string, string> headers;
				Uri uri;
				if (nxToken != null) {
					uri = MakeUri("ec2/transactionBus/websocket", "format=json", "wss");
					headers = new Dictionary<string, string>
					{
						{ "Authorization", "Bearer " + nxToken }
					};
				} else {
					uri = MakeUri("ec2/messageBus", "format=json", "wss");
					headers = new Dictionary<string, string>
					{
						{ "X-NetworkOptix-VideoWall", "{" + Program._mmAppliance.mmApplianceID + "}" }
					};
				}

				using (WebSocket ws = new WebSocket(uri.ToString())) {
					ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Default;
					// The certificate is accepted only when no policy errors are reported; any
					// error is logged and the connection refused.
					ws.SslConfiguration.ServerCertificateValidationCallback = (sender, cert, chain, error) => {
						if (error != SslPolicyErrors.None) {
							MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "Socket certificate error: " + error);
							return false;
						}
						return true;
					};
					// Sends the appliance id as user name with an empty password,
					// pre-authenticating on the first request.
					ws.SetCredentials(Program._mmAppliance.mmApplianceID, "", true);
					ws.CustomHeaders = headers;
					ws.OnMessage += HandleMessage;
					ws.OnError += HandleError;
					ws.OnClose += HandleClose;
					ws.Connect();
					// The loop ends when any screen client stops, the socket is no longer alive,
					// or another thread clears the flag; the 3-second sleep bounds how long that
					// takes to notice.
					while (_ReceiveSocketEvents) {
						Thread.Sleep(3000);
						if (ws.IsAlive) {
							for (int i_region = 0; i_region < _regionCount; i_region++) {
								// One inactive screen client ends the whole wall session.
								if (!_ScreenClient[i_region].IsActive()) {
									_ReceiveSocketEvents = false; // graceful exit
									break;
								}
							}
						} else {
							MMDebug.ConsoleWriteLine("\nWALL ws.IsAlive == false");
							_ReceiveSocketEvents = false; // graceful exit
						}
					}

					// Screen clients are stopped here too, so they end whenever the wall session
					// ends, not only when an outside caller stops it.
					for (int i_region = 0; i_region < _regionCount; i_region++) {
						_ScreenClient[i_region].StopReceivingNotificaitions();
					}

					// Detaching under the lock waits for any message being handled to finish, so
					// no handler runs against a closing socket.
					lock (_SyncLock) {
						ws.OnMessage -= HandleMessage;
						ws.OnError -= HandleError;
						ws.OnClose -= HandleClose;
						ws.Close();
					}
				}
			} catch (WebException wex) {
				MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "ThreadWebSocketReader WebException raised!");
				MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "\n{0}", wex.Message);
				MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "\n{0}", wex.Status);
			} catch (Exception ex) {
				MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "ThreadWebSocketReader Exception raised!");
				MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "Source : " + ex.Source);
				MMDebug.ConsoleWriteLineDbg(DEBUG_NX_API, ConsoleColor.Black, "Message : " + ex.Message);
			} finally {
				// Guarantees IsActive turns false after an exception, so Main's wait loop ends and
				// it can retry.
				_ReceiveSocketEvents = false;
			}
		}

		/// <summary>
		/// The flag is set before the thread starts so the reader loop is entered; the screen
		/// clients start right after the thread is launched, without waiting for the socket to
		/// connect.
		/// </summary>
		public void StartReceivingNotifications() {
			_ReceiveSocketEvents = true;
			_TransactionsThread = new System.Threading.Thread(ThreadWebSocketReader);
			_TransactionsThread.Start();
			for (int i_region = 0; i_region < _regionCount; i_region++) {
				_ScreenClient[i_region].StartReceivingNotifications();
			}
		}

		public bool IsActive() {
			return _ReceiveSocketEvents;
		}

		/// <summary>
		/// Join blocks until the reader thread notices the cleared flag, which can take up to its
		/// 3-second sleep. The return value is Program._restart, which is true unless a
		/// removeVideowall for this wall arrived.
		/// </summary>
		public bool StopReceivingNotificaitions() {
			for (int i_region = 0; i_region < _regionCount; i_region++) {
				_ScreenClient[i_region].StopReceivingNotificaitions();
			}

			_ReceiveSocketEvents = false;
			if (_TransactionsThread != null) {
				_TransactionsThread.Join();
			}
			return Program._restart;
		}
	}
}
