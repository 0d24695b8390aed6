/*
 * Declares the kinds of change passed as the first argument of NotifyDataChanged; the sample
 * import, for example, reports its execute, undo and redo as DataChanged when its ShouldNotify is
 * set.
 */
namespace Draviza.Piro.AppController
{
    /// <summary>
    /// Names the kind of change that the controller's NotifyDataChangedEvent reports.
    /// </summary>
    public enum DataChangedEvents
    {
        /// <summary>
        /// No value is given explicitly, so the members are numbered from 0 in declaration order:
        /// DataChanged is the type's default, and inserting a name shifts the numbers of all names
        /// after it.
        /// </summary>
        DataChanged,
        DataNew,
        Modified,
        Update,
        Undo,
        AfterDataModelChanged,
        Application,
        ChangedOrderdFluidTransports,
        CurrentProjectChanged,
        DETAIL_COMPONENT_CHANGED,
        HandlingTabDetailSampleListViewGridCellFocusRequested,
        HighlightedItemSelected,
        LightweightDataChanged,
        ManualTransportSelectionChanged,
        ModelObjectSelected,
        MultipleEventsOccurred,
        OnDataStructureChanged,
        OptionsChanged,
        Password_Ok,
        ProjectChangedEvent,
        ProjectSettingsChanged,
        RefreshHighlightedPositions,
        SampleRackDefinitionChanged,
        SelectableItemsChanged,
        SelectionChanged,
        TransportCommandSelectionChanged,
        TransportSelectionChanged,
        ValidateCompletedEvent,
        ValidateSuccessEvent,
        WellAssignedToMix
    }
}
