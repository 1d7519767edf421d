/*
 * Holds the observation rounds produced by mapping service data.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
  using System.Collections.Generic;

  public class ObservationRoundsMappingResult
  {
    public IEnumerable<ObservationRound> ObservationRounds { get; set; }
  }
}
