/*
 * Keeps display locations keyed by DisplayLocationNid, and display location surveys keyed by the
 * location they belong to, one survey per location. Each add is journaled as "@@f" or "@@g" before
 * the keyed assignment, so a later entry for the same key replaces the earlier one.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    /// <summary>
    /// Only a negative DisplayLocationNid counts as new; zero does not.
    /// </summary>
    public bool HasNewDisplayLocations
    {
      get { return DisplayLocations.Any(x => x.DisplayLocationNid < 0); }
    }

    private Dictionary<int, DisplayLocation> _displayLocations = new Dictionary<int, DisplayLocation>();
    
    public IEnumerable<DisplayLocation> DisplayLocations { get { return _displayLocations.Values; } }
    public int NbrDisplayLocations { get { return _displayLocations.Count; } }

    public void AddOrReplaceDisplayLocation(DisplayLocation displayLocation)
    {
      AppendAndBackupDisplayLocation(displayLocation);
      AddOrReplaceDisplayLocationCore(displayLocation);
    }

    private void AddOrReplaceDisplayLocationCore(DisplayLocation displayLocation)
    {
      _displayLocations[displayLocation.DisplayLocationNid] = displayLocation;
    }

    private readonly Dictionary<int, DisplayLocationSurvey> _displayLocationSurveysByLocation = new Dictionary<int, DisplayLocationSurvey>();
    
    public IEnumerable<DisplayLocationSurvey> DisplayLocationSurveys { get { return _displayLocationSurveysByLocation.Values; } }
    public int NbrDisplayLocationSurveys { get { return _displayLocationSurveysByLocation.Count; } }

    public void AddOrReplaceDisplayLocationSurvey(DisplayLocationSurvey survey)
    {
      AppendAndBackupDisplayLocationSurvey(survey);
      AddOrReplaceDisplayLocationSurveyCore(survey);
    }

    private void AddOrReplaceDisplayLocationSurveyCore(DisplayLocationSurvey survey)
    {
      _displayLocationSurveysByLocation[survey.DisplayLocationNid] = survey;
    }

    /// <summary>
    /// Looks up the survey by location number through GetOrDefault.
    /// </summary>
    public DisplayLocationSurvey GetDisplayLocationSurveyForLocation(int displayLocationNid)
    {
      return _displayLocationSurveysByLocation.GetOrDefault(displayLocationNid);
    }
  }
}
