/*
 * Wraps one project for a grouped, filterable list. Prepare copies the model and offline flag from
 * InData and precomputes the display name and two group keys, and Apply matches a filter text
 * against those three strings.
 */
using Microsoft.Extensions.Logging;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models;
using ValriVio.Core.Models.API.Addresses.Projects;
using System;

namespace ValriVio.Core.ViewModels.Addresses.Projects
{
  [MvvmCross.Preserve(AllMembers = true)]
  public class ProjectItemViewModel : ViewModelBase<ProjectItemViewModel.InData>, IFilterable
  {
    private bool _isOfflineEnabled;

    public ProjectItemViewModel(
      ILocaleAdapter localeAdapter,
      IDeviceInfoAdapter deviceInfoAdapter)
      : base(localeAdapter, deviceInfoAdapter)
    {
    }

    public ProjectModel Model { get; private set; }

    /// <summary>
    /// Read from Model on each access and never change-notified.
    /// </summary>
    public bool IsActive => Model.IsActive();

    public bool IsMainActive => Model.IsMainActive();

    public string DisplayedName { get; private set; }

    public string ProjectType => Model.ProjectType;

    public string TopGroupKey { get; private set; }

    public string SecondGroupKey { get; private set; }

    public bool IsOfflineEnabled
    {
      get => _isOfflineEnabled;
      // The internal setter lets ProjectsListViewModel update the flag when a project's offline
      // state is toggled.
      internal set => SetProperty(ref _isOfflineEnabled, value);
    }

    public override void Prepare(InData parameter)
    {
      if (parameter is null)
      {
        throw new ArgumentNullException(nameof(parameter));
      }

      Model = parameter.Model;
      IsOfflineEnabled = parameter.IsOfflineEnabled;
      DisplayedName = Model.GetDisplayedName();
      // Projects without a filial id are grouped under "#", so after Prepare neither key is null
      // or empty.
      TopGroupKey = string.IsNullOrEmpty(Model.FilialId)
                  ? "#"
                  : Model.FilialId;
      SecondGroupKey = string.IsNullOrEmpty(Model.ProjectGroup)
                     ? "#"
                     : Model.ProjectGroup;
    }

    /// <summary>
    /// Case-insensitive substring match against the name, then the filial key, then the group key;
    /// an empty or null filter matches everything. Example: "tow" matches the name "North Tower",
    /// and "#" matches any project missing a filial id or group.
    /// </summary>
    public bool Apply(string filter)
    {
      if (string.IsNullOrEmpty(filter))
      {
        return true;
      }

      if (DisplayedName != null && DisplayedName.Contains(filter, StringComparison.InvariantCultureIgnoreCase))
      {
        return true;
      }

      if (TopGroupKey != null && TopGroupKey.Contains(filter, StringComparison.InvariantCultureIgnoreCase))
      {
        return true;
      }

      if (SecondGroupKey != null && SecondGroupKey.Contains(filter, StringComparison.InvariantCultureIgnoreCase))
      {
        return true;
      }

      return false;
    }

    [MvvmCross.Preserve(AllMembers = true)]
    public class InData
    {
      public InData(ProjectModel model
        , bool isOfflineEnabled)
      {
        Model = model
          ?? throw new ArgumentNullException(nameof(model));
        IsOfflineEnabled = isOfflineEnabled;
      }

      public ProjectModel Model { get; }

      public bool IsOfflineEnabled { get; }
    }
  }
}
