/*
 * Wraps the list of tips in one object that the tips JSON is deserialized into.
 */
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.TipsModels
{
	public class TipsCollection
	{
		public List<Tip> Tips { get; set; }
	}
}
