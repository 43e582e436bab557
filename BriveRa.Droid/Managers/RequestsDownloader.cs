using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BriveRa.Models.Orm;
using NLog;

namespace BriveRa.Droid.Managers
{
	/// <summary>
	/// Carries one downloaded request list; null is refused so handlers can enumerate without
	/// checking.
	/// </summary>
	public class OnlineRequestsDownloadedEventArgs : EventArgs
	{
		public readonly IEnumerable<GeoreportRequest> Requests;

		public OnlineRequestsDownloadedEventArgs(IEnumerable<GeoreportRequest> requests)
		{
			if (requests == null)
			{
				throw new ArgumentNullException("requests");
			}
			Requests = requests;
		}
	}

	/// <summary>
	/// Runs a polling loop that downloads requests every five minutes, or after one minute
	/// following a failure, until stopped.
	/// </summary>
	public class RequestsDownloader
	{
		private static Logger Log = LogManager.GetCurrentClassLogger();

		private bool _isRunning;
		private Thread _thread;
		private BriveRa.Managers.GeoreportManager _georeportManager;
		private bool _stopRequested;
		private bool _restart;
		/// <summary>
		/// Identifies the latest loop so a stopping older loop does not trigger a second restart.
		/// </summary>
		private Guid _lastThreadId;

		/// <summary>
		/// Appelé après téléchargment avec succès d'une liste de demandes.
		/// </summary>
		public event EventHandler<OnlineRequestsDownloadedEventArgs> RequestsDownloaded;

		/// <summary>
		/// Appelé lorsqu'une tentative de téléchargement a échoué.
		/// </summary>
		public event EventHandler RequestsDownloadFailed;

		/// <summary>
		/// Délai nécessaire avant d'amorcer le premier téléchargement. Ceci évite de faire télécharger immédiatement dès qu'on revient sur le fragment.
		/// Le délai n'est pas appliqué lorsqu'on force la vérification à ce moment.
		/// </summary>
		public int StartDelay { get; internal set; }

		public bool IsRunning
		{
			get	{	return _isRunning; }
		}

		public readonly int MillisecondsDelay = 5 * 60 * 1000;
		public readonly int ErrorMillisecondsDelay = 60 * 1000;

		public RequestsDownloader(BriveRa.Managers.GeoreportManager georeportManager)
		{
			_georeportManager = georeportManager;
			_lastThreadId = Guid.NewGuid();
		}

		private void CreateAndStartThread()
		{
			_lastThreadId = Guid.NewGuid();
			// The lambda reads the field when the thread runs, so the id is the one set just above
			// unless another start happens first.
			_thread = new Thread(() => ContinuouslyUpdateOnlineRequests(_lastThreadId));
			_stopRequested = false;
			_isRunning = true;
			_thread.Start();
		}

		/// <summary>
		/// Demande nouveau downloader
		/// </summary>
		public void Start()
		{
			Log.Debug("Start()");
			if (!_isRunning)
			{
				CreateAndStartThread();
			}
			else
			{
				Log.Debug("La boucle de téléchargement des demandes a déjà été lancée mais n'a pas été arrêtée (deuxième appel à Start).");
			}
		}

		/// <summary>
		/// Démande arrêt et redémarrage du downloader.
		/// </summary>
		public void Restart(int startDelay = 0)
		{
			Log.Debug("Restart(startDelay:{0})", startDelay);
			StartDelay = startDelay;
			if (!_isRunning)
			{
				CreateAndStartThread();
			}
			else
			{
				// While a loop runs, restart is deferred: the loop stops and OnThreadStopped
				// starts a new one.
				_stopRequested = true;
				_restart = true;
			}
		}

		/// <summary>
		/// Demande arrêt du downloader.
		/// </summary>
		public void Stop()
		{
			_stopRequested = true;
			// A stop also cancels a restart still pending from Restart.
			_restart = false;
			Log.Debug("stop requested");
		}

		private void OnThreadStopped(Guid loopId)
		{
			Log.Debug("{0} ({1})", nameof(OnThreadStopped), loopId);
			// Only the loop matching the newest id may restart, which avoids two loops running
			// after rapid restarts.
			if (_restart)
			{
				if (loopId == _lastThreadId)
				{
					_restart = false;
					CreateAndStartThread();
				}
			}
		}

		/// <summary>
		/// Async void on a new thread: after the first await the loop continues on pool threads and
		/// the thread itself ends early.
		/// </summary>
		private async void ContinuouslyUpdateOnlineRequests(Guid loopId)
		{
			Log.Debug("ContinuouslyUpdateOnlineRequests");
			// Wait start delay
			if (StartDelay > 0)
			{
				await Task.Delay(StartDelay);
			}
			int downloadCount = 0;
			while (!_stopRequested)
			{
				Log.Debug("{0} while iteration {1}", loopId, downloadCount);
				downloadCount++;
				try
				{
					// Stop flags are rechecked between steps so a stop takes effect without
					// waiting for the full delay.
					if (_stopRequested) { break; }
					Log.Debug("{0} GetRequestsAsync", loopId);
					IEnumerable<GeoreportRequest> requestsOnLine = await _georeportManager.GetRequestsAsync().ConfigureAwait(false);

					if (_stopRequested) { break; }
					Log.Debug("{0} RequestsDownloaded?.Invoke", loopId);
					// The list is materialized so handlers get a fixed snapshot rather than a lazy
					// query.
					RequestsDownloaded?.Invoke(this, new OnlineRequestsDownloadedEventArgs(requestsOnLine.ToList()));

					if (_stopRequested) { break; }
					Log.Debug("{0} Task.Delay en cas de succès", loopId);
					await SteppedDelay(MillisecondsDelay);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "{0} Erreur de téléchargement => RequestsDownloadFailed?.Invoke", loopId);
					RequestsDownloadFailed?.Invoke(this, new EventArgs());

					if (_stopRequested) { break; }
					Log.Debug("{0} Task.Delay en cas d'erreur", loopId);
					await SteppedDelay(ErrorMillisecondsDelay);
				}
			}
			Log.Debug("{0} Exit while et ContinuouslyUpdateOnlineRequests", loopId);
			// Flags are reset before OnThreadStopped so a restart can create a new loop cleanly.
			_stopRequested = false;
			_isRunning = false;

			OnThreadStopped(loopId);
		}

		/// <summary>
		/// Délai d'attente non-bloquant qui évalue les demandes d'arrêt régulièrement (0.2sec).
		/// </summary>
		private async Task SteppedDelay(int delay)
		{
			Log.Debug("SteppedDelay");
			int millisecondsStep = 200;
			// s'assurer qu'il reste plus de temps que le step
			if (millisecondsStep > delay)
			{
				millisecondsStep = delay;
			}

			int waited = 0;
			while (waited < delay)
			{
				await Task.Delay(millisecondsStep);
				waited += millisecondsStep;
				if (_stopRequested) { break; }
			}
			Log.Debug("exit {0} {1}/{2}", nameof(SteppedDelay), waited, delay);
		}
	}
}
