namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	using System.Net.Http;

	/// <summary>
	/// No-op initializer, so that callers never need to check Initializer for null.
	/// </summary>
	public class NullHttpClientInitalizer : IHttpClientInitalizer
	{
		private NullHttpClientInitalizer ()
		{
			//ensures that we can only access this instance through this static member
		}

		public static readonly IHttpClientInitalizer Instance = new NullHttpClientInitalizer ();

		#region IHttpClientInitalizer Members

		public void Initialize (HttpClient httpClient)
		{
			//does nothing, we are a simple NULL object
		}

		#endregion
	}
}
