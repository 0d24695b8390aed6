/*
 * Provides a MEF-exported reaction export filter for Bio-Rad, built on the Roche cycler filter.
 * ShowDialog gets a new view model from the composition container, links it back to this filter,
 * loads saved options from the user registry and opens the dialog. Export then turns each reaction
 * well that holds a sample on the plate selected in that view model into a ReactionExport and
 * hands the list to ExportWriter. SaveSettings and LoadSettings share one registry key and do
 * nothing while no view model is set, so ShowDialog has to run before them and before Export.
 */
using System;
using Draviza.Piro.Domain.FunctionalAreas;
using System.Collections.Generic;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.ExportFilters.Exceptions;
using Draviza.Piro.AppController.ExportFilters.Interfaces;
using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.Domain;
using System.ComponentModel.Composition;
using Draviza.Common.Texts;
using Draviza.BioRadExportFilter.View.Interface;
using Draviza.BioRadExportFilter.ViewModel;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using RocheCyclerExportFilter.ViewModel;

namespace Draviza.BioRadExportFilter
{
    /// <summary>
    /// <see cref="Export"/> on this filter is only called for targeting reactions based on samples in a certain well position set in the
    /// <see cref="BioRadExportViewModel"/> after show dialog method has been called. 
    /// </summary>
    [Export(typeof(IExportFilter))]
    public class BioRadExportFilter : RocheCyclerExportFilter.RocheCyclerExportFilter
    {
        /// <summary>
        /// Shared by every instance; the keys looked up in it are used by FilterName and the
        /// empty-export warning.
        /// </summary>
        private static readonly ModuleTextsCache ModuleTexts = new ModuleTextsCache("Piro", "BioRadExportFilter");

        [ImportingConstructor]
        public BioRadExportFilter(IApplicationController appController)
            : base(appController)
        {
        }

        #region IExportFilter Members

        public override string FilterName
        {
            // Passes "Bio-Rad export" along with the key, so the name shown is the module text for
            // that key with this string as the default.
            get { return ModuleTexts.GetText("File.ReactionExport.BioRadExport", "Bio-Rad export"); }
        }

        public override string ImageSource
        {
            get
            {
                var uriSource = new Uri(
                    @"pack://application:,,,/BioRadExportFilter;component/Icons/BioRad_16x16.png",
                    UriKind.RelativeOrAbsolute);

                // Only the path part of the pack URI is returned, not the full URI string.
                return uriSource.AbsolutePath;
            }
        }

        public override void ShowDialog(object owner)
        {
            ApplicationContext context = ApplicationContext.Context();

            // In this mode nothing is created or shown, so _viewModel keeps whatever it held
            // before, possibly null.
            if (context.ItestMode)
            {
                return;
            }
            // The view model part is non-shared, so each call gets a new dialog state.
            _viewModel = context.CompositionContainer.GetExportedValue<BioRadExportViewModel>();
            // Set before LoadSettings and ShowDialog so the dialog's commands can reach back to
            // this filter.
            _viewModel.ReactionExportFilter = this;
            // Loaded after the view model exists, because LoadSettings does nothing while
            // _viewModel is null.
            LoadSettings();
            _viewModel.ShowDialog(owner);
        }

        public override bool ShouldExportReactionMatrix { get { return false; } }
        #endregion


        #region IReactionExportFilter Members

        public ReactionExportTargetName TargetName
        {
            get;
            set;
        }

        public override void Export()
        {
            // Checked outside the try, so a missing writer surfaces as InvalidOperationException
            // rather than being wrapped.
            if (ExportWriter == null)
            {
                throw new InvalidOperationException("ReactionExportWriter has not been set.");
            }

            try
            {
                var reactionExports = new List<ReactionExport>();

                foreach (var position in _viewModel.SelectedPlateViewModel.Plate.Positions)
                {
                    // Reads as (FunctionalArea is ReactionArea) == false, so every position
                    // outside a reaction area is skipped.
                    if (position.FunctionalArea is ReactionArea == false) continue;
                    var wellContent = ((position.Allocation as Well).Content) as ReactionContent;
                    var reactionDefinition = wellContent.Definition;

                    // Reaction wells without a sample produce no row at all.
                    if (wellContent.SampleContent != null)
                    {
                        var reactionExport = new ReactionExport();
                        // Both coordinate forms are kept: the writer splits Coordinate into row
                        // letter and column, e.g. "A12" gives row A and column 12.
                        reactionExport.Well = position.FullDisplayCoordinate;
                        reactionExport.Coordinate = position.DisplayCoordinate;
                        reactionExport.ReactionDefinition = reactionDefinition;
                        reactionExport.SampleName = wellContent.SampleName;
                        reactionExport.SampleID = wellContent.SampleID;
                        // Two decimals in _enCulture, e.g. 1.5 becomes "1.50".
                        reactionExport.Concentration = wellContent.Concentration.ToString("0.00", _enCulture);
                        reactionExport.ReactionContent = wellContent;
                        // Mix always ends up non-null: the mix's display name, or an empty string
                        // when there is no mix or its source isn't Content.
                        if (reactionDefinition.HasMix)
                        {
                            var mixComponent = reactionDefinition.MixComponent;
                            // A source that is not Content gives an empty mix name.
                            Content mix = mixComponent.Source as Content;
                            if (mix != null)
                            {
                                reactionExport.Mix = mix.DisplayName;
                            } 
                            else
                            {
                                reactionExport.Mix = string.Empty;
                            }
                            
                        }
                        else
                        {
                            reactionExport.Mix = string.Empty;
                        }
                        reactionExports.Add(reactionExport);
                    }
                }
                // The warning does not stop the export; BioRadExportWriter returns on an empty
                // list without opening a file.
                if (reactionExports.Count < 1)
                {
                    var message = ModuleTexts.GetText("UnableToExport.NoSamplesUsedInTargetReactions",
                                                      "Unable to write a valid export file. There are no samples used by the reactions you selected. Please only export reactions containing samples.");

                    _applicationController.ShowWarningMessageDialog(message, false);
                }
                ExportWriter.Write(reactionExports);
            }
            catch (Exception ex)
            {
                // Any failure inside the try, including a cast that yields null, reaches callers
                // as ReactionExportFilterException with the cause as inner exception.
                throw new ReactionExportFilterException("Unable to export reactions.", ex);
            }
        }
        #endregion


        #region IFilter Members

        public override void SaveSettings()
        {
            if (_viewModel != null)
            {
                // CreateSubKey opens the key, creating it if missing; LoadSettings reads this same
                // path.
                var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
                    BrandingService.Branding.RegistryRoot + @"\Settings\StandardExportFilters\BioRadExportFilter");
                // The encoding is stored by its code page number; LoadSettings rebuilds it with
                // Encoding.GetEncoding.
                key.SetValue("SelectedEncoding", _viewModel.SelectedEncoding.CodePage, Microsoft.Win32.RegistryValueKind.DWord);
                // With DWord kind the booleans are stored as numbers, true as 1 and false as 0,
                // which LoadSettings parses back.
                key.SetValue("IsTabSeparatorChecked", _viewModel.IsTabSeparatorChecked, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("IsSemicolonSeparatorChecked", _viewModel.IsSemicolonSeparatorChecked, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("IsCommaSeparatorChecked", _viewModel.IsCommaSeparatorChecked, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("IsOtherSeparatorChecked", _viewModel.IsOtherSeparatorChecked, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("IsFileHasHeadersChecked", _viewModel.IsFileHasHeadersChecked, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("IsFileHasPlateInfosChecked", _viewModel.IsFileHasPlateInfosChecked, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("OtherSeparatorChar", _viewModel.OtherSeparatorChar, Microsoft.Win32.RegistryValueKind.String);
                // Only the folder is kept; a file name FileInfo can't handle throws here and is
                // ignored, so the values already written stay saved.
                try
                {
                    if (!string.IsNullOrEmpty(_viewModel.ExportFilename))
                    {
                        key.SetValue("ExportFolder", new System.IO.FileInfo(_viewModel.ExportFilename).DirectoryName, Microsoft.Win32.RegistryValueKind.String);
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        public override void LoadSettings()
        {
            if (_viewModel != null)
            {
                // OpenSubKey returns null when nothing was saved yet, and then the view model
                // keeps its own defaults.
                var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(BrandingService.Branding.RegistryRoot + @"\Settings\StandardExportFilters\BioRadExportFilter");
                if (key != null)
                {
                    // Each read falls back to the view model's current value, so a missing
                    // registry value leaves that option unchanged. A stored value that isn't plain
                    // digits makes int.Parse with NumberStyles.None throw.
                    _viewModel.IsTabSeparatorChecked = int.Parse(key.GetValue("IsTabSeparatorChecked", _viewModel.IsTabSeparatorChecked ? "1" : "0").ToString(), System.Globalization.NumberStyles.None) == 0 ? false : true;
                    // The separator flags are read in order tab, semicolon, comma, other and
                    // reading stops at the first one set, e.g. a stored tab of 1 leaves the other
                    // three as they are.
                    if (!_viewModel.IsTabSeparatorChecked)
                    {
                        _viewModel.IsSemicolonSeparatorChecked = int.Parse(key.GetValue("IsSemicolonSeparatorChecked", _viewModel.IsSemicolonSeparatorChecked ? "1" : "0").ToString(), System.Globalization.NumberStyles.None) == 0 ? false : true;
                        if (!_viewModel.IsSemicolonSeparatorChecked)
                        {
                            _viewModel.IsCommaSeparatorChecked = int.Parse(key.GetValue("IsCommaSeparatorChecked", _viewModel.IsCommaSeparatorChecked ? "1" : "0").ToString(), System.Globalization.NumberStyles.None) == 0 ? false : true;
                            if (!_viewModel.IsCommaSeparatorChecked)
                            {
                                _viewModel.IsOtherSeparatorChecked = int.Parse(key.GetValue("IsOtherSeparatorChecked", _viewModel.IsOtherSeparatorChecked ? "1" : "0").ToString(), System.Globalization.NumberStyles.None) == 0 ? false : true;
                            }
                        }
                    }
                    if (!_viewModel.IsTabSeparatorChecked && !_viewModel.IsSemicolonSeparatorChecked && !_viewModel.IsCommaSeparatorChecked && !_viewModel.IsOtherSeparatorCharEnabled)
                    {
                        // Picks comma when the check above finds none of the options set.
                        _viewModel.IsCommaSeparatorChecked = true; // it must be one of them, default to commas
                    }

                    _viewModel.OtherSeparatorChar = key.GetValue("OtherSeparatorChar", _viewModel.OtherSeparatorChar).ToString();
                    // GetEncoding takes the stored code page; the current one is the default if
                    // none was saved.
                    _viewModel.SelectedEncoding = System.Text.Encoding.GetEncoding(int.Parse(key.GetValue("SelectedEncoding", _viewModel.SelectedEncoding.CodePage).ToString(), System.Globalization.NumberStyles.None));
                    _viewModel.IsFileHasHeadersChecked = int.Parse(key.GetValue("IsFileHasHeadersChecked", _viewModel.IsFileHasHeadersChecked ? "1" : "1").ToString(), System.Globalization.NumberStyles.None) == 0 ? false : true;
                    _viewModel.IsFileHasPlateInfosChecked = int.Parse(key.GetValue("IsFileHasPlateInfosChecked", _viewModel.IsFileHasPlateInfosChecked ? "1" : "0").ToString(), System.Globalization.NumberStyles.None) == 0 ? false : true;
                }
            }
        }
        #endregion
    }
}
