/*
 * Runs a firmware upgrade of a device's streamer from a wizard page, doing all device work on a
 * BackgroundWorker. The worker checks for a serial reply, gets the device's IP address and
 * confirms it answers ICMP ping. It then reads the device type and opens the firmware file, walks
 * the device's web bootloader pages, posts the file as multipart form data, confirms it and polls
 * an install progress page. Afterwards it waits for the web server, reboots over serial, re-checks
 * the version and sends a defaults command. The worker records progress in _context and
 * _currentAction, which _updateUI shows on the UI thread, and WizardNext chooses the next page
 * from _firmwareFile and the context's states.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using UpgradeWizard.Properties;
using System.Net.Cache;
using System.Diagnostics;
using Wizard.UI;

namespace UpgradeWizard
{
	internal class Page7UpgradeStreamer : AbortableWizardPage
	{
		/// <summary>
		/// One 1 MiB buffer serves two purposes: it drains unwanted response bodies, and it reads
		/// firmware chunks, each of which is followed by one progress report and one flush.
		/// </summary>
		private const int DATA_BUFFER_SIZE = 1048576;

		/// <summary>
		/// Each http format below takes the device's IP string through String.Format.
		/// </summary>
		private const string BOOTLOADER_PAGE = "http://{0}/bl_index.asp";
		private const string START_UPDATE_PAGE = "http://{0}/naimupdate.asp";
		private const string PREPARE_UPDATE_PAGE = "http://{0}/1000/firmware_update_prepare_indication.asp";
		private const string FIRMWARE_UPDATE_PAGE = "http://{0}/1000/bl_firmware_update.asp";
		private const string SEND_FIRMWARE_PAGE = "http://{0}/goform/formPostHandler";
		/// <summary>
		/// This is a path, not a format: it is matched with Contains against the final response
		/// path or the redirect Location header to see whether the device accepted the upload.
		/// </summary>
		private const string CONFIRM_UPLOAD_PAGE = "/1000/firmware_update/bl_confirm_download.asp";
		private const string SEND_CONFIRM_UPLOAD = "http://{0}/goform/formDownloadConfirmationHandler?button=++++++Ok++++++";
		private const string INSTALL_PROGRESS_PAGE = "http://{0}/1000/firmware_update/bl_flash_burn_status.asp";
		private const string ROOT_PAGE = "http://{0}/";

		/// <summary>
		/// Timeout for each single HTTP attempt, in milliseconds (120 s), applied in
		/// _getNoExceptionResponse.
		/// </summary>
		private const int HTTP_TIMEOUT = 120000;
		/// <summary>
		/// Cap in milliseconds on GETIP polling, measured from the first query. It is only checked
		/// after a reply or timeout, so the real wait can run a few seconds past it.
		/// </summary>
		private const int GET_IP_TIMEOUT = 40000;
		/// <summary>
		/// Minimum time from the start of IP polling before the ping check. For example, if the
		/// address arrives after 10,000 ms, the worker sleeps another 15,000 ms.
		/// </summary>
		private const int SEDMP_STARTUP_TIME = 25000;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label _uploadingLabel;
		private System.Windows.Forms.Label _reprogrammingLabel;
		private System.Windows.Forms.Label _uploadingTitleLabel;
		private System.Windows.Forms.Label label2;
		private Wizard.Controls.EtchedLine etchedLine1;
		private System.Windows.Forms.Label _restartingLabel;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label _currentActionLabel;
		private System.Windows.Forms.Label _installingTitleLabel;

		/// <summary>
		/// Set by the worker thread just before ReportProgress and read by _updateUI on the UI
		/// thread.
		/// </summary>
		private string _currentAction = "";


		/// <summary>
		/// Builds the controls without a context.
		/// </summary>
		private Page7UpgradeStreamer()
		{
			InitializeComponent();
		}

		public Page7UpgradeStreamer(UpgradeContext context) : base(context)
		{
			InitializeComponent();
		}

		/// <summary>
		/// Disables all wizard buttons so the user cannot leave mid-upgrade. A new worker is
		/// created on each activation, so entering the page again restarts the whole sequence.
		/// </summary>
		private void Page7UpgradeStreamer_SetActive(object sender, CancelEventArgs e)
		{
			SetWizardButtons(WizardButtons.None);

			_context.ResetUploadStats();
			_currentAction = "";

			_updateUI();

			_worker = new BackgroundWorker();
			_worker.WorkerReportsProgress = true;
			_worker.WorkerSupportsCancellation = true;
			_worker.DoWork += new DoWorkEventHandler(worker_DoWork);
			_worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
			_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
			_worker.RunWorkerAsync();
		}

		/// <summary>
		/// Each step runs only if the one before it returned true. Every step returns false once
		/// cancellation is pending, so the chain stops early. The device reset follows only a
		/// confirmed REBOOT, and all exceptions are caught here, so the completed handler sees no
		/// Error and WizardNext chooses the page from the context alone.
		/// </summary>
		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = (BackgroundWorker) sender;
			try
			{
				if(worker_establishComms(worker))
				{
					if(worker_findIPAddress(worker))
					{
						if(worker_startUpload(worker) &&
							worker_uploadFile(worker))
						{
							_currentAction = Resources.StreamerRebooting;
							worker.ReportProgress(100);

							worker_waitForAudivoInstall(worker);
							if (worker_rebootWithCommand(worker, "*NVM REBOOT\r"))
							{
								worker_resetDevice(worker);
							}
						}
					}
				}
			}
			catch(WebException ex)
			{
				// Only connection-level failures mark the address as unreachable. An HTTP or
				// protocol error leaves UnitiIPAccessible as it was.
				if(ex.Status == WebExceptionStatus.ConnectFailure ||
					ex.Status == WebExceptionStatus.ReceiveFailure ||
					ex.Status == WebExceptionStatus.SendFailure ||
					ex.Status == WebExceptionStatus.Timeout ||
					ex.Status == WebExceptionStatus.RequestCanceled)
				{
					_context.UnitiIPAccessible = false;
				}
				Console.WriteLine("Web exception during Audivo upgrade: " + ex.Message);
			}
			catch(Exception ex)
			{
				Console.WriteLine("Exception during Audivo upgrade: " + ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Sends up to 60 PINGs, and each one gets a 1-second read window. Any line at all counts
		/// as a reply, so the first non-null read ends the loop with true, and 60 silent windows
		/// end it with false.
		/// </summary>
		private bool worker_establishComms(BackgroundWorker worker)
		{
			Regex anyLine = new Regex(@".*");
			Regex[] matches = { anyLine };
			int attempts				= 0;
			string result				= null;

			do
			{
				// try and talk to the Uniti several times waiting a second each time
				_currentAction = Resources.StreamerConnectingSerial;
				worker.ReportProgress(0);
			
				_context.ComPort.MyWriteLine("*NVM PING\r");
				// Are we getting a response?
				result = readComPortUntil(worker, matches, 1000);
				// A cancel leaves result null, so the method returns false.
				if(worker.CancellationPending)
				{
					break;
				}
			
			} while(++attempts < 60 &&
				result == null);

			return result != null;
		}

		/// <summary>
		/// Polls GETIP until a usable address parses or GET_IP_TIMEOUT passes. If the context
		/// already holds an address, no GETIP is sent and only the startup wait and ping checks
		/// run.
		/// </summary>
		private bool worker_findIPAddress(BackgroundWorker worker)
		{
			Regex failResponse = new Regex(@"^#NVM ERROR: ");
			Regex getIP = new Regex(@"^#NVM GETIP[ ]+([^ ]+)");
			Regex[] matches = { getIP, failResponse };
			string result				= null;

			_currentAction = Resources.StreamerFindingIP;
			worker.ReportProgress(0);

			configureRequiredMessages(worker);
			var startTime = DateTime.Now;
			Console.WriteLine("Starting to Ping at: " + startTime.ToString());
			while(!worker.CancellationPending && _context.UnitiIP == null)
			{
				_context.ComPort.MyWriteLine("*NVM GETIP\r");
				result = readComPortUntil(worker, matches, 5000);
				if(result != null)
				{
					Match match					= getIP.Match(result);
					string ipString				= null;
					
					if(match.Success)
					{
						ipString				= match.Groups[1].Value;
					}

					if(ipString == null || ipString == "NA" || ipString == "0.0.0.0")
					{
						if((DateTime.Now.Subtract(startTime)).TotalMilliseconds > GET_IP_TIMEOUT)
						{
							break;
						}
							
						for(uint i = 0; i < 5 && !worker.CancellationPending; i++)
						{
							Thread.Sleep(1000);
						}
					}
					else
					{
						try
						{
							// A parse failure leaves UnitiIP null but still ends the loop, so no
							// ping runs and the method returns false.
							_context.UnitiIP		= IPAddress.Parse(ipString);
						}
						catch(Exception)
						{
							Console.WriteLine("Failed to parse Uniti address: " + ipString);
						}
						break;
					}
				}
				else if((DateTime.Now.Subtract(startTime)).TotalMilliseconds > GET_IP_TIMEOUT)
				{
					break;
				}
			} // while

			if(_context.UnitiIP != null)
			{
				// Elapsed time is measured from the first GETIP, not from the device reboot.
				var elapsed = (int) (DateTime.Now.Subtract(startTime)).TotalMilliseconds;
				if(elapsed < SEDMP_STARTUP_TIME)
				{
					Console.WriteLine("Not enough time elapsed from reboot to ping complete.  Waiting " + (SEDMP_STARTUP_TIME - elapsed).ToString() + "ms");
					Thread.Sleep(SEDMP_STARTUP_TIME - elapsed);
				}

				_currentAction = Resources.StreamerCheckingIP;
				worker.ReportProgress(0);
				// Up to 6 pings, 5 s apart. The last result written to UnitiIPAccessible decides
				// the outcome.
				for(int tries = 0; tries < 6 && !worker.CancellationPending; tries++)
				{
					try
					{
						using Ping ping			= new Ping();
						PingReply pingReply		= ping.Send(_context.UnitiIP);
						_context.UnitiIPAccessible = (pingReply.Status == IPStatus.Success);
						if(!_context.UnitiIPAccessible)
						{
							Console.WriteLine("Ping failed: " + pingReply.Status.ToString());
						}
					}
					catch(Exception ex)
					{
						_context.UnitiIPAccessible				= false;
						Console.WriteLine("Ping threw exception: " + ex.Message);
					}

					// Breaking at tries == 5 avoids a pointless 5 s sleep after the final ping.
					if(_context.UnitiIPAccessible || tries == 5)
					{
						break;
					}
					else
					{
						Console.WriteLine("Waiting 5 seconds and trying ping again");
						Thread.Sleep(5000);
					}
				}
			}
			else
			{
				Console.WriteLine("Ping deemed to have failed at: " + DateTime.Now.ToString());
			}

			worker.ReportProgress(0);

			// Reachability, not the parsed address alone, decides whether the upload starts.
			return(!worker.CancellationPending && _context.UnitiIPAccessible);
		}

		/// <summary>
		/// Reads the device type and opens the matching firmware file. The loop repeats only while
		/// Reprogramming is Pending and no FirmwareFileStreamer is set.
		/// </summary>
		private bool worker_startUpload(BackgroundWorker worker)
		{
			Regex failResponse = new Regex(@"^#NVM ERROR: ");
			Regex getSEDMPType = new Regex(@"^#NVM GETSEDMPTYPE[ ]+([^ ]+)");
			Regex[] matches = { getSEDMPType, failResponse };
			uint attempts						= 0;
		
			_currentAction = Resources.StreamerGetType;
			worker.ReportProgress(0);
			do
			{
				string result = null;
				string sedmpType = null;

				_context.ComPort.MyWriteLine("*NVM GETSEDMPTYPE\r");
				result				= readComPortUntil(worker, matches, 5000);
				if (result != null)
				{
					Match match = getSEDMPType.Match(result);
					if (match.Success)
					{
						sedmpType = match.Groups[1].Value;
					}
				}

				// An error line, a timeout or "NA" counts as an unusable answer. The seventh one
				// (attempts was 6 before the increment) marks failure, which ends the loop.
				if (sedmpType == null || sedmpType == "NA")
				{
					if (attempts++ >= 6)
					{
						_context.Reprogramming = ActionState.Failed;
					}
					else if (sedmpType != null)
					{
						for (uint i = 0; i < 5 && !worker.CancellationPending; i++)
						{
							Thread.Sleep(1000);
						}
					}
				}
				else
				{
					// The type is stored first. If FirmwareFileStreamer is then still null,
					// reprogramming is marked Failed.
					_context.StreamerType = sedmpType;
					if (_context.FirmwareFileStreamer == null)
					{
						_context.Reprogramming = ActionState.Failed;
					}
				}
			} while (!worker.CancellationPending &&
						_context.Reprogramming == ActionState.Pending &&
						_context.FirmwareFileStreamer == null);

			// An open failure is only logged. A null _firmwareFile makes the method return false,
			// and WizardNext routes to pages 7a, 7d or 7e.
			if (_context.FirmwareFileStreamer != null)
			{
				try
				{
					_firmwareFile = _context.FirmwareFileStreamer.OpenRead();
				}
				catch (Exception ex)
				{
					Console.WriteLine("Unable to open firmware file " + _context.FirmwareFileStreamer.Name + ": " + ex.Message);
				}
			}

			worker.ReportProgress(0);
			return(!worker.CancellationPending && _firmwareFile != null);
		}

		/// <summary>
		/// Returns true only when the install progress page reached 100%. Along the way it sets
		/// Reprogramming to Failed or Success, so WizardNext can see that the upload was accepted
		/// even when this method returns false.
		/// </summary>
		private bool worker_uploadFile(BackgroundWorker worker)
		{
			ActionState result					= ActionState.Pending;
			HttpWebResponse response			= null;

			_currentAction						= Resources.StreamerWaitingForUploadMode;
			worker.ReportProgress(0);
			try
			{
				//Uniti boot loader will stall sometimes for 3 seconds - this breaks connection.
				//Workaround is to pre-empt the Bootloader boot via additional handshake.

				long totalSize							= _context.FirmwareFileStreamer.Length;
				long uploadedSoFar						= 0;
				byte[] buffer							= new byte[DATA_BUFFER_SIZE];
				int read								= 0;
				
				// If the bootloader page is not OK, the device is asked to enter update mode
				// through the start and prepare pages. After 15 s the bootloader page is requested
				// again, and that response decides the next check.
				HttpWebRequest request					= (HttpWebRequest) HttpWebRequest.Create(String.Format(BOOTLOADER_PAGE, _context.UnitiIPString));
				response						= _getNoExceptionResponse(request, worker);
				if(response.StatusCode != HttpStatusCode.OK)
				{
					//reset http connection just in case - ignore all errors
					response.Close();
						
					request						= (HttpWebRequest) HttpWebRequest.Create(String.Format(START_UPDATE_PAGE, _context.UnitiIPString));
					response					= _getNoExceptionResponse(request, worker);
					if(response.StatusCode == HttpStatusCode.OK)
					{
						Stream responseStream	= response.GetResponseStream();
						// The body is read to its end and discarded before the response is closed.
						while(responseStream.Read(buffer, 0, buffer.Length) != 0)
						{
							// nothing to do with this data
						}
						response.Close();
						
						request					= (HttpWebRequest) HttpWebRequest.Create(String.Format(PREPARE_UPDATE_PAGE, _context.UnitiIPString));
						response				= _getNoExceptionResponse(request, worker);
						if(response.StatusCode == HttpStatusCode.OK)
						{
							responseStream		= response.GetResponseStream();
							while(responseStream.Read(buffer, 0, buffer.Length) != 0)
							{
								// nothing to do with this data
							}
							response.Close();
							
							// now wait for a bit to be sure that the Uniti bootloader is ready for us
							for(uint i = 0; i < 15 && !worker.CancellationPending; i++)
							{
								Thread.Sleep(1000);
							}
							
							request				= (HttpWebRequest) HttpWebRequest.Create(String.Format(BOOTLOADER_PAGE, _context.UnitiIPString));
							response			= _getNoExceptionResponse(request, worker);
						} // prepare update response ok
					} // start update response ok
				} // Bootloader handshake response ok

				// This covers any non-OK bootloader answer, whichever request produced it. result
				// stays Pending, so the method returns false.
				if(response.StatusCode != HttpStatusCode.OK || worker.CancellationPending)
				{
					_context.Reprogramming					= ActionState.Failed;
				}
				else
				{
					//start upgrade

					response.Close();
					request						= (HttpWebRequest) HttpWebRequest.Create(String.Format(FIRMWARE_UPDATE_PAGE, _context.UnitiIPString));
					response					= _getNoExceptionResponse(request, worker);
					Stream responseStream		= response.GetResponseStream();
					while(responseStream.Read(buffer, 0, buffer.Length) != 0)
					{
						// nothing to do with this data
					}
				}
					
				// On the failure path this re-checks the same bootloader response and so takes the
				// Failed branch again. Otherwise it checks the firmware update page response.
				if(response.StatusCode != HttpStatusCode.OK || worker.CancellationPending)
				{
					_context.Reprogramming					= ActionState.Failed;
				}
				else
				{
					// The boundary is 27 dashes followed by the current tick count in hex.
					string boundary						= "---------------------------" + DateTime.Now.Ticks.ToString("x");
					string FILE_HEADER_FORMAT			= "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
					string FORM_HEADER_FORMAT			= "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n";
					string END_AREA_FORMAT				= "\r\n--" + boundary + "--\r\n";

					// The body layout is: boundary, file part header, file bytes, boundary, field
					// header, the text "Upload", then the closing boundary. Each boundary starts
					// with CRLF.
					byte[] FORM_DATA_BOUNDARY			= Encoding.ASCII.GetBytes("\r\n--" +boundary + "\r\n");
					byte[] FILE_FORM_HEADER				= Encoding.UTF8.GetBytes(String.Format(FILE_HEADER_FORMAT, "appFirmware", _context.FirmwareFileStreamer.Name));
					byte[] FIELD_FORM_HEADER			= Encoding.UTF8.GetBytes(String.Format(FORM_HEADER_FORMAT, "appFirmware"));
					byte[] FORM_UPLOAD_FIELD			= Encoding.UTF8.GetBytes("Upload");
					byte[] END_AREA						= Encoding.ASCII.GetBytes(END_AREA_FORMAT);

					_currentAction						= Resources.StreamerUploading;
					worker.ReportProgress(0);
	
					response.Close();

					request									= (HttpWebRequest) HttpWebRequest.Create(String.Format(SEND_FIRMWARE_PAGE, _context.UnitiIPString));
					request.ContentType						= "multipart/form-data; boundary=" + boundary;
					request.Method							= "POST";
					request.KeepAlive						= true;
					request.Credentials						= CredentialCache.DefaultCredentials;
					request.Referer							= String.Format(FIRMWARE_UPDATE_PAGE, _context.UnitiIPString);
					request.Headers["Origin"]				= String.Format("http://{0}", _context.UnitiIPString);
					request.Headers["Cache-Control"]		= "max-age=0";

					// This must equal the exact number of bytes written below, with the boundary
					// counted twice, because write buffering is off and the body is streamed with
					// a fixed length.
					request.ContentLength					= _context.FirmwareFileStreamer.Length
															+ FORM_DATA_BOUNDARY.Length*2
															+ FILE_FORM_HEADER.Length
															+ FIELD_FORM_HEADER.Length
															+ FORM_UPLOAD_FIELD.Length
															+ END_AREA.Length
															;
					
					// With buffering off, the body goes to the device as it is written, so the
					// per-chunk progress reports follow the real transfer.
					request.AllowWriteStreamBuffering		= false;		// Potentially need more control of the ProgressBar/status Label.

					Stream uploadStream = request.GetRequestStream();
					try
					{
						uploadStream.Write(FORM_DATA_BOUNDARY, 0, FORM_DATA_BOUNDARY.Length);
						uploadStream.Write(FILE_FORM_HEADER, 0, FILE_FORM_HEADER.Length);

						while ((read = _firmwareFile.Read(buffer, 0, buffer.Length)) != 0 && !worker.CancellationPending)
						{
							uploadStream.Write(buffer, 0, read);
							uploadedSoFar += read;
							// For example, a 3,145,728-byte file is written in three
							// 1,048,576-byte chunks, which report 33, 66 and 100 through integer
							// division.
							worker.ReportProgress((int)((uploadedSoFar * 100) / totalSize));
							uploadStream.Flush();
						}
						uploadStream.Write(FORM_DATA_BOUNDARY, 0, FORM_DATA_BOUNDARY.Length);
						uploadStream.Write(FIELD_FORM_HEADER, 0, FIELD_FORM_HEADER.Length);
						uploadStream.Write(FORM_UPLOAD_FIELD, 0, FORM_UPLOAD_FIELD.Length);
						uploadStream.Write(END_AREA, 0, END_AREA.Length);
						uploadStream.Flush();
					}
					finally
					{
						uploadStream.Close();
					}

					// With 0 retries the POST is sent once on the caller's own request. A failure
					// with no response is rethrown rather than retried.
					response								= _getNoExceptionResponse(request, worker, 0);

					// The upload counts as accepted in two cases. Either a followed redirect
					// landed on the confirm page, or a redirect status carries a Location that
					// points to it.
					if( (response.StatusCode == HttpStatusCode.OK &&
								response.ResponseUri.AbsolutePath.Contains(CONFIRM_UPLOAD_PAGE)
						) ||
						( (response.StatusCode == HttpStatusCode.Found ||
								response.StatusCode == HttpStatusCode.Redirect ||
								response.StatusCode == HttpStatusCode.RedirectMethod
							) &&
							response.Headers[HttpResponseHeader.Location].Contains(CONFIRM_UPLOAD_PAGE)
						)
					)
					{
						// Marked Success once the unit accepted the upload; WizardNext reads this to
						// decide on Page7b.
						_context.Reprogramming				= ActionState.Success;

						if(!worker.CancellationPending)
						{
							// The confirm page URL comes from the final response URI or from the
							// Location header. It is fetched once and also used as the Referer for
							// the confirmation.
							string confirmURL;
							if (response.StatusCode == HttpStatusCode.OK)
                            {
								confirmURL = response.ResponseUri.ToString();
							}
							else
							{
								confirmURL = response.Headers[HttpResponseHeader.Location];
							}

							response.Close();
							request								= (HttpWebRequest)HttpWebRequest.Create(confirmURL);
							response							= _getNoExceptionResponse(request, worker);
							Stream responseStream				= response.GetResponseStream();
							while(responseStream.Read(buffer, 0, buffer.Length) != 0)
							{
								// nothing to do with this data
							}
							response.Close();

							// confirm upload

							request						= (HttpWebRequest) HttpWebRequest.Create(String.Format(SEND_CONFIRM_UPLOAD, _context.UnitiIPString));
							
							_currentAction				= Resources.StreamerInstalling;
							// Any non-zero LinesSent makes _updateUI swap the uploading title for
							// the installing title.
							_context.LinesSent			= 100;
							worker.ReportProgress(0);
					
							request.Referer				= confirmURL;
							response					= _getNoExceptionResponse(request, worker);
							// The confirmation accepts OK or any of the three redirect statuses.
							if( (response.StatusCode != HttpStatusCode.OK &&
									response.StatusCode != HttpStatusCode.Found &&
									response.StatusCode != HttpStatusCode.Redirect &&
									response.StatusCode != HttpStatusCode.RedirectMethod
								) || 
								worker.CancellationPending
							)
							{
								_context.Reprogramming	= ActionState.Failed;
							}
							else
							{
								// The confirmation's Location, when present, is used as the
								// progress page. Otherwise INSTALL_PROGRESS_PAGE is used.
								string updateRoot		= response.Headers[HttpResponseHeader.Location];
								// Captures the number before "% completed." in a table cell, for
								// example 42 from "42% completed.</td>".
								Regex progressMatch		= new Regex(@"([0-9]+)%[ \t]+completed.</td>");
								int lastPercent			= -1;
								int backsliding			= 0;
								int percentComplete		= 0;
								if(updateRoot == null)
								{
									updateRoot				= String.Format(INSTALL_PROGRESS_PAGE, _context.UnitiIPString);
								}

								// Success is set before the install finishes. Only result, which
								// the loop sets, decides the method's return value.
								_context.Reprogramming		= ActionState.Success;		// Because it is quite optimistic
								worker.ReportProgress(0);
								do
								{
									response.Close();
									// Get progress - loop with delay until get response "%"
									request					= (HttpWebRequest) HttpWebRequest.Create(updateRoot);
									response				= _getNoExceptionResponse(request, worker);

									if(response.StatusCode == HttpStatusCode.OK)
									{
										responseStream		= response.GetResponseStream();
										StreamReader reader	= new StreamReader(responseStream);
										string flashPage	= reader.ReadToEnd();
										Match match			= progressMatch.Match(flashPage);
										reader.Close();
										responseStream.Close();
										
										if(match.Success)
										{
											percentComplete	= int.Parse(match.Groups[1].Value);
										}
									}
									else if(response.StatusCode == HttpStatusCode.NotFound &&
											percentComplete > 0 &&
											readComPortUntil(worker, new Regex[] { new Regex(@"^[Bb]ooting") }, 1000) != null)
									{
										// Audivo rebooted sooner than expected, we probably just missed a 100% response
										percentComplete		= 100;
									}

									// Values above 100 are clamped. A value that does not rise
									// counts as backsliding. The counter never resets, so the 31st
									// non-rising poll in total fails the install.
									if(percentComplete >= 100)
									{
										percentComplete		= 100;
									}
									else if(percentComplete <= lastPercent)
									{
										// backsliding complete, allow 30 attempts before failing, the +2 seconds it takes to finish should not go backwards
										if(backsliding++ >= 30)
										{
											result			= ActionState.Failed;
										}
									}

									
									if(percentComplete >= 0)
									{
										worker.ReportProgress(percentComplete);
										lastPercent			= percentComplete;
									}

									if(percentComplete == 100)
									{
										result				= ActionState.Success;
									}
									else
									{
										// Waits 2 s between polls, checking for cancellation each
										// second. After 100% the loop ends without waiting.
										for(uint i = 0; i < 2 && !worker.CancellationPending; i++)
										{
											Thread.Sleep(1000);
										}
									}
								} while(!worker.CancellationPending && result == ActionState.Pending);
							}
						} // cancellation check
					} // response OK
				} // response OK
			} // try
			finally
			{
				// Closes whichever response was open last, even when an exception is leaving the
				// method.
				if(response != null)
				{
					response.Close();
				}
			}

			return(result == ActionState.Success);
		}

		/// <summary>
		/// Waits 5 s, then requests the root page until any HTTP answer comes back, including error
		/// statuses, since _getNoExceptionResponse returns those. A WebException just repeats the
		/// loop, so only an answer or cancellation ends it.
		/// </summary>
		private void worker_waitForAudivoInstall(BackgroundWorker worker)
		{
			// first give the web server time to come back up
			Thread.Sleep(5000);

			while(!worker.CancellationPending)
			{
				try
				{
					HttpWebRequest request		= (HttpWebRequest) HttpWebRequest.Create(String.Format(ROOT_PAGE, _context.UnitiIPString));
					HttpWebResponse response	= _getNoExceptionResponse(request, worker);
					if(response != null)
					{
						response.Close();
						break;
					}
				}
				catch(WebException)
				{
					// This is anticipated
				}
			}
		}

		/// <summary>
		/// Resets the message config, then polls VERSION until a version line arrives or 120
		/// unmatched replies or timeouts have been counted. It then resets the message config
		/// again, sends RS232PORT OFF and issues a defaults reboot.
		/// </summary>
		private void worker_resetDevice(BackgroundWorker worker)
		{
			Regex versionMatch						= new Regex(@"^#NVM VERSION ([^ ]+).*$");

			Regex[] matches = {	new Regex(@".*") };
			int attempts				= 0;
			string result				= null;
			
			_context.Restarting				= ActionState.Pending;
			_currentAction					= Resources.StreamerResetting;
			worker.ReportProgress(100);

			int tries = 0;
			// Up to 5 tries, stopping at the first non-null result from configureRequiredMessages.
			while (tries++ < 5 && result == null && !worker.CancellationPending)
			{
				result = configureRequiredMessages(worker);
			}

			// Restarting was just set to Pending, so this loop always runs at least once unless
			// the worker is cancelled. A non-version line sleeps 1 s, but a timeout does not
			// because the read already waited 1 s.
			while (!worker.CancellationPending && attempts < 120 && _context.Restarting != ActionState.Success)
			{
				_context.ComPort.MyWriteLine("*NVM VERSION\r");
				result						= readComPortUntil(worker, matches, 1000);
				if (result != null)
				{
					if (versionMatch.Match(result).Success)
					{
						_context.Restarting = ActionState.Success;
					}
					else
					{
						// try and talk to the Uniti several times waiting a second each time
						attempts++;

						Thread.Sleep(1000);
					}
				} else
				{
					attempts++;
				}
			} // while

			// before we check the common ones let's reset the active message config to known starting defaults
			configureRequiredMessages(worker);

			// now for an extra safety allow the Uniti to finish staring up the web server before moving on
			for (int i = 0; i < 10 && !worker.CancellationPending; i++)
			{
				Thread.Sleep(500);
			}
			
			if(!worker.CancellationPending)
			{
				// Legacy systems get FACTDEFAULT and all others the other defaults command.
				// Restarting ends up reflecting that last reboot.
				_context.ComPort.MyWriteLine("*NVM RS232PORT OFF\r");
				readComPortUntil(worker, matches, 1000);
				if (_context.IsLegacySystem)
				{
					worker_rebootWithCommand(worker, "*NVM FACTDEFAULT\r");
				}
				else
				{
					worker_rebootWithCommand(worker, "*NVM AUDIVODEFAULT\r");
				}
			}
		}

		/// <summary>
		/// Sends a serial command, expects "#NVM &lt;command&gt; &lt;word&gt;" or an error line,
		/// then waits until the device answers pingForVersion.
		/// </summary>
		private bool worker_rebootWithCommand(BackgroundWorker worker, string command)
		{
			// For example, "*NVM REBOOT\r" becomes the pattern "#NVM REBOOT[ ]+([^ ]+).*".
			// Replacing "*NVM" also removes the leading asterisk, which would otherwise be an
			// invalid quantifier.
			Regex restartResult = new Regex(command.Replace("*NVM", "#NVM").Replace("\r", "") + @"[ ]+([^ ]+).*");
			Regex[] restartResponses = { restartResult, new Regex(@"#NVM ERROR: .*") };
			int loopCount						= 0;
			string productName					= "";
			string firmwareVersion				= "";
			string result						= null;

			_context.ComPort.MyWriteLine(command);
			result = readComPortUntil(worker, restartResponses, 1000);
			// No reply still counts as Pending, because the device may reboot before it answers.
			// Any reply word other than OK or REBOOTING marks Failed and skips the waiting.
			if (result == null)
			{
				_context.Restarting = ActionState.Pending;
			}
			else
			{
				Match match = restartResult.Match(result);
				if (match.Success && (match.Groups[1].Value == "OK" || match.Groups[1].Value == "REBOOTING"))
				{
					_context.Restarting = ActionState.Pending;
				}
				else
				{
					// We could actually be failing here if we are talking to an old SEDMP
					_context.Restarting = ActionState.Failed;
				}
			}
			
			worker.ReportProgress(100);
			if(_context.Restarting == ActionState.Pending)
			{
			    // give some time to reboot in case it was actually successful
			    Thread.Sleep(5000);
			}

			result = null;
			// Allows up to 31 failed pingForVersion calls. worker_pingProgress is the callback:
			// when it gets a count above 3 it sets Restarting to Success, which also ends this
			// loop.
			while(!worker.CancellationPending &&
				_context.Restarting == ActionState.Pending &&
				result == null)
			{
				result						= pingForVersion(worker, new BaseWizardPage.PingProgressValue(worker_pingProgress), 1, ref productName, ref firmwareVersion);
				if(result != null)
				{
					_context.Restarting		= ActionState.Success;
				}
				else if(++loopCount > 30)
				{
					_context.Restarting		= ActionState.Failed;
				}
			}

			return(_context.Restarting == ActionState.Success);
		}

		/// <summary>
		/// Always returns 100. Past the fourth call it marks the restart as successful.
		/// </summary>
		private int worker_pingProgress(int loopCount)
		{
			if(loopCount > 3)
			{
				_context.Restarting		= ActionState.Success;
			}
			return(100);
		}
			
		/// <summary>
		/// Advances to the next page automatically only when neither the worker nor the wizard was
		/// cancelled.
		/// </summary>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if(!e.Cancelled && !_context.Cancelled && e.Error == null)
			{
				SetWizardButtons(WizardButtons.Next);
				PressButton(WizardButtons.Next);
			}
		}

		/// <summary>
		/// Runs on the UI thread because the worker was started from SetActive on that thread.
		/// </summary>
		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			_context.UploadPercent						= (uint) e.ProgressPercentage;
			_updateUI();
		}

		/// <summary>
		/// A null _firmwareFile means no upload began. Then page 7d is for an unknown or
		/// unreachable address, 7a for a state other than Failed, and 7e for Failed. Otherwise the
		/// file is closed, and the order is 7b for an unaccepted upload on a reachable device, then
		/// 7c for a failed restart, else Page8Complete.
		/// </summary>
		private void Page7UpgradeStreamer_WizardNext(object sender, Wizard.UI.WizardPageEventArgs e)
		{
			if(_firmwareFile == null) 
			{
				if(_context.UnitiIP == null || !_context.UnitiIPAccessible)
				{
					e.NewPage					= typeof(Page7dUpgradeStreamer).Name;
				}
				else if (_context.Reprogramming != ActionState.Failed)
				{
					e.NewPage					= typeof(Page7aUpgradeStreamer).Name;
				}
				else
				{
					e.NewPage					= typeof(Page7eUpgradeStreamer).Name;
				}
			}
			else
			{
				_firmwareFile.Close();
				_firmwareFile = null;

				if(_context.Reprogramming != ActionState.Success && _context.UnitiIPAccessible )
				{
					e.NewPage					= typeof(Page7bUpgradeStreamer).Name;
				}
				else if(_context.Restarting != ActionState.Success)
				{
					e.NewPage					= typeof(Page7cUpgradeStreamer).Name;
				}
				else
				{
					e.NewPage					= typeof(Page8Complete).Name;
				}
			}
		}

		/// <summary>
		/// Copies the shared context and action text into the labels. It must run on the UI thread.
		/// </summary>
		private void _updateUI()
		{
			_reprogrammingLabel.Text	= LocalisedEnumName.NameForEnum(_context.Reprogramming);
			if(_context.LinesSent > 0)
			{
				_uploadingTitleLabel.Visible		= false;
				_installingTitleLabel.Visible		= true;
			}
			else
			{
				_uploadingTitleLabel.Visible		= true;
				_installingTitleLabel.Visible		= false;
			}
			_uploadingLabel.Text		= String.Format(Resources.PercentUploadFormat, _context.UploadPercent);
			_restartingLabel.Text		= LocalisedEnumName.NameForEnum(_context.Restarting);
			_currentActionLabel.Text	= _currentAction;
		}

		/// <summary>
		/// Makes retries + 1 attempts. Earlier attempts use fresh copies of the request, because an
		/// HttpWebRequest cannot be sent twice. An HTTP error status comes back as a normal
		/// response from WebException.Response. Only a failure with no response sleeps 15 s and
		/// retries, and on the last attempt it is rethrown. Cancellation can leave the result null.
		/// </summary>
		private HttpWebResponse _getNoExceptionResponse(HttpWebRequest request, BackgroundWorker worker, int retries)
		{
			HttpWebResponse response				= null;

			for(int attempt = 0; attempt < retries + 1 && !worker.CancellationPending; attempt++)
			{
				try
				{
					// earlier attempts use a fresh request with the caller's Referer, the caller's own request is kept for the last one
					HttpWebRequest attemptRequest;
					if(attempt == retries)
					{
						attemptRequest				= request;
					}
					else
					{
						attemptRequest				= (HttpWebRequest) HttpWebRequest.Create(request.RequestUri);
						attemptRequest.Referer		= request.Referer;
					}

					Console.WriteLine("Requesting: " + attemptRequest.RequestUri);
					attemptRequest.Timeout			= HTTP_TIMEOUT;
					// Bypassing the cache makes each progress poll reach the device.
					attemptRequest.CachePolicy		= new RequestCachePolicy(RequestCacheLevel.BypassCache);
					response						= (HttpWebResponse) attemptRequest.GetResponse();
					break;
				}
				catch(WebException ex)
				{
					response						= (HttpWebResponse) ex.Response;
					if(response != null)
					{
						break;
					}

					if(attempt == retries)
					{
						throw;
					}

					Console.WriteLine("Audivo web server not responding; wait 15 seconds and try again:" + ex.Message);
					Thread.Sleep(15000);
				}
			}

			return(response);
		}

		private HttpWebResponse _getNoExceptionResponse(HttpWebRequest request, BackgroundWorker worker)
		{
			// The default of 7 retries gives up to 8 attempts with 15 s pauses between them.
			return(_getNoExceptionResponse(request, worker, 7));
		}

		/// <summary>
		/// Disposes designer components along with the page.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the controls from resources and wires SetActive and WizardNext, which start the
		/// upgrade and choose the following page.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page7UpgradeStreamer));
			this._uploadingLabel = new System.Windows.Forms.Label();
			this._reprogrammingLabel = new System.Windows.Forms.Label();
			this._uploadingTitleLabel = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.etchedLine1 = new Wizard.Controls.EtchedLine();
			this._restartingLabel = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this._currentActionLabel = new System.Windows.Forms.Label();
			this._installingTitleLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// Banner
			// 
			resources.ApplyResources(this.Banner, "Banner");
			// 
			// _uploadingLabel
			// 
			resources.ApplyResources(this._uploadingLabel, "_uploadingLabel");
			this._uploadingLabel.Name = "_uploadingLabel";
			// 
			// _reprogrammingLabel
			// 
			resources.ApplyResources(this._reprogrammingLabel, "_reprogrammingLabel");
			this._reprogrammingLabel.Name = "_reprogrammingLabel";
			// 
			// _uploadingTitleLabel
			// 
			resources.ApplyResources(this._uploadingTitleLabel, "_uploadingTitleLabel");
			this._uploadingTitleLabel.Name = "_uploadingTitleLabel";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// etchedLine1
			// 
			this.etchedLine1.Edge = Wizard.Controls.EtchEdge.Top;
			resources.ApplyResources(this.etchedLine1, "etchedLine1");
			this.etchedLine1.Name = "etchedLine1";
			// 
			// _restartingLabel
			// 
			resources.ApplyResources(this._restartingLabel, "_restartingLabel");
			this._restartingLabel.Name = "_restartingLabel";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// _currentActionLabel
			// 
			resources.ApplyResources(this._currentActionLabel, "_currentActionLabel");
			this._currentActionLabel.Name = "_currentActionLabel";
			// 
			// _installingTitleLabel
			// 
			resources.ApplyResources(this._installingTitleLabel, "_installingTitleLabel");
			this._installingTitleLabel.Name = "_installingTitleLabel";
			// 
			// Page7UpgradeStreamer
			// 
			this.Controls.Add(this._installingTitleLabel);
			this.Controls.Add(this._currentActionLabel);
			this.Controls.Add(this._restartingLabel);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.etchedLine1);
			this.Controls.Add(this._uploadingLabel);
			this.Controls.Add(this._reprogrammingLabel);
			this.Controls.Add(this._uploadingTitleLabel);
			this.Controls.Add(this.label2);
			this.Name = "Page7UpgradeStreamer";
			resources.ApplyResources(this, "$this");
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.Page7UpgradeStreamer_SetActive);
			this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.Page7UpgradeStreamer_WizardNext);
			this.Controls.SetChildIndex(this.Banner, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this._uploadingTitleLabel, 0);
			this.Controls.SetChildIndex(this._reprogrammingLabel, 0);
			this.Controls.SetChildIndex(this._uploadingLabel, 0);
			this.Controls.SetChildIndex(this.etchedLine1, 0);
			this.Controls.SetChildIndex(this.label5, 0);
			this.Controls.SetChildIndex(this._restartingLabel, 0);
			this.Controls.SetChildIndex(this._currentActionLabel, 0);
			this.Controls.SetChildIndex(this._installingTitleLabel, 0);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}
}
