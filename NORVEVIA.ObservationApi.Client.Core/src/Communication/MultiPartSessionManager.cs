/*
 * Scopes per-part request settings to a multipart upload. The constructor saves the factory's
 * current initializer. Each SetPartIndex swaps in an initializer that carries the session id, part
 * index and total count. Dispose restores the saved initializer, so the manager belongs in a using
 * block around the part uploads.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	using System;

	public class MultiPartSessionManager : IDisposable
	{
		private readonly ICreateHttpClient _createHttpClient;
		private readonly string _sessionId;
		private readonly int _totalPartCount;
		private readonly IHttpClientInitalizer _originalInitializer;

		/// <summary>
		/// Stays at -1 until SetPartIndex is first called.
		/// </summary>
		private int _partIndex = -1;

		public MultiPartSessionManager (ICreateHttpClient createHttpClient, string sessionId, int totalPartCount)
		{
			if (createHttpClient == null)
			{
				throw new ArgumentNullException ("createHttpClient");
			}

			_createHttpClient = createHttpClient;
			_sessionId = sessionId;
			_totalPartCount = totalPartCount;
			_originalInitializer = createHttpClient.Initializer;
		}

		public int PartIndex
		{
			get
			{
				return _partIndex;
			}
		}

		public int TotalPartCount
		{
			get
			{
				return _totalPartCount;
			}
		}

		public void SetPartIndex (int partIndex)
		{
			_partIndex = partIndex;
			_createHttpClient.Initializer = new HttpClientInitalizer (_sessionId, _partIndex, _totalPartCount);
		}

		public void Dispose ()
		{
			_createHttpClient.Initializer = _originalInitializer;
		}

		public string ProgressStatusText
		{
			get
			{
				// Single-part or empty sessions show no suffix. Otherwise index 2 of 5 gives "
				// [2/5]".
				if (TotalPartCount <= 1)
				{
					return string.Empty;
				}

				return string.Format (" [{0}/{1}]", PartIndex, TotalPartCount);
			}
		}
	}
}
