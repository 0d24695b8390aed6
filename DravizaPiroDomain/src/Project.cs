using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.Domain.Validation;
using System.Collections.ObjectModel;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Common.Utils;
using System.ComponentModel;
using Draviza.Common.Extensions;
using System.Configuration;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.Domain
{
   /// <summary>
   /// Project is an abstract class, defining all protocol methods.
   /// We have one domain class for each specific device type, deriving a concrete class from this Project class.
   /// </summary>
   [Serializable]
   public abstract class Project : ModelBase
   {
      #region constants

      /// <summary>
      /// Warning sound file
      /// </summary>
      public const string WarningBeepingSoundfile = "Warning.wav";
      public const string AlertSoundfile = "Alert_1.wav";

      /// <summary>
      /// tip types (used to display icon for tip types in configuration screen)
      /// </summary>
      public const int TipRealVolume300ul = 300000;
      /// <summary>
      /// Real volumes are the usable capacities in project units of 0.001 µl. For example, 180000
      /// is 180 µl for the 200 µl tip and 980000 is 980 µl for the 1000 µl tip.
      /// </summary>
      public const int TipRealVolume200ul = 180000;
      public const int TipRealVolume20ul = 20000;
      public const int TipRealVolume50ul = 50000;
      public const int TipRealVolume63ul = 63000;
      public const int TipRealVolume85ul = 85000;
      public const int TipRealVolume1000ul = 980000;
      /// <summary>
      /// Visible volumes are the nominal sizes shown to the user, in the same 0.001 µl units.
      /// </summary>
      public const int TipVisibleVolume1000ul = 1000000;
      public const int TipVisibleVolume300ul = 300000;
      public const int TipVisibleVolume200ul = 200000;
      public const int TipVisibleVolume85ul = 85000;
      public const int TipVisibleVolume63ul = 63000;
      public const int TipVisibleVolume50ul = 50000;
      public const int TipVisibleVolume20ul = 20000;

      public const int MultiDispensingMoveAbovePlateHeight = 5000;

      /// <summary>
      /// level sensing constants
      /// </summary>
      public const int LevelsensingCriticalLevelToAspirateFromWellBottom = 3000;
      public const int LevelsensingCriticalLevelToNotifyPostRunReport = 2000;
      public const int AspirationRetraceCorrectionDistance = 3000;
      public const int AspirationMoveDownBeforeAspirating = 2000;
      public const int DropAspirationCorrectionVolume = 2000;
      public const int DispensingOffset = 500;
      public const int LevelSensingStartOverFluidOffset = 15000;
      public const int TipAdjustmentLevelSensingStartOverTipRack = 5000;

      /// <summary>
      /// minimum volume if transporting fluid from or to alternative well
      /// </summary>
      public const int AlternativeWellMininumTransportVolume = 10000;

      public const int MinimumDistanceFromWellBottom = 500;
      public const bool ShouldUseCharacteristicVolumeCheck = true;
      public const int CleanTipAboveFluidDelta = 3500;

      /// <summary>
      /// factor to convert project volumes to micro liters
      /// </summary>
      public const double VolumeConversionFactorToMicroLiters = 1000d;

      /// <summary>
      /// The largest volume input accepted, 100000000 units, which is 100000 µl.
      /// </summary>
      public const int MaxVolumeInput = 100000000;
      public const int MaxMixCount = 100;
      public const int AlternativeWellAdditionalVolumeWhenCarryingOverFluid = 20000;
      public const int MultidispensingDispenseAllAboveFluidLevelDistance = 3500;
      public const int HoodStateChangeDeltaTimeSpan = 600;
      public const int CapDetectionImmersionDepth = 1000;
      public const int CapDetectionBeginLevelSensingDelta = 5000;

      private Robot _robot;
      private string _projectLocation;
      private bool _isMultidispensing;
      private bool _postRunReportLoaded;
      private bool _shouldUsePathfinderAlgorithm;
      private bool _shouldUseLevelsensingForDefinedWells;
      private bool _shouldForceTipChange;
      private bool _canSave;
      private bool _isTransportListManuallySorted;
      private bool _isHepaFilterActivated;
      private int _currentVersion;

      [NonSerialized]
      private ManualTransportCommandRepository _manualFluidTransportsRepository;

      /// <summary>
      /// Gets or sets the template password.
      /// </summary>
      /// <value>
      /// The template password.
      /// </value>
      public string TemplatePassword { get; set; }

      /// <summary>
      /// Gets or sets the project execution info.
      /// </summary>
      /// <value>
      /// The project execution info.
      /// </value>
      public ProjectExecutionInfo ProjectExecutionInfo { get; set; }
      #endregion
      #region fields

      readonly List<FunctionalArea> _functionalAreas = new List<FunctionalArea>();
      readonly List<FluidTransport> _fluidTransports = new List<FluidTransport>();

      private readonly Dictionary<ModelBase, List<ValidationMessage>> _validationMessageDict =
         new Dictionary<ModelBase, List<ValidationMessage>>();

      private List<RobotExecutionBase> _executedEvents = new List<RobotExecutionBase>();
      private int _levelsensingNTimes = 1;
      private bool _shouldSkipMissingSamples = true;

      /// <summary>
      /// This list is used to register all different types of Content for multidispensing transport,
      /// in case of JSON-Deserialization
      /// </summary>
      protected List<Type> _multidispensingContentTypeList = new List<Type>();
      #endregion

      protected Project()
      {
         // The repository is created per instance and marked NonSerialized, so it is missing after
         // binary deserialization.
         this._manualFluidTransportsRepository = new ManualTransportCommandRepository(this);
         TemplatePassword = string.Empty;
         ProjectExecutionInfo = new ProjectExecutionInfo();
         ProjectExecutionInfo.BasedOnProjectName = string.Empty;
         ProjectExecutionInfo.ShouldShowUserRemarkInReports = false;
      }

      /// <summary>
      /// Calculates the project volume to micro liters.
      /// </summary>
      /// <param name="volume">The volume.</param>
      /// <returns></returns>
      public static double ProjectVolumeToMicroLiters(int volume)
      {
         // Project volumes are integers in thousandths of a microliter. For example, 180000
         // becomes 180.0 µl and 1 becomes 0.001 µl. Dividing by a double keeps the fraction.
         return volume / VolumeConversionFactorToMicroLiters;
      }

      /// <summary>
      /// Micros the liters to project volume.
      /// </summary>
      /// <param name="volume">The volume.</param>
      /// <returns></returns>
      public static int MicroLitersToProjectVolume(double volume)
      {
         // Rounds to the nearest integer rather than truncating, so a fractional microliter count
         // converts to the closest project unit. For example, 12.3456 µl becomes 12346 and 0.0004
         // µl becomes 0. The result overflows int for inputs above about 2,147,483 µl.
         return (int)System.Math.Round(volume * VolumeConversionFactorToMicroLiters);
      }

      /// <summary>
      /// Factory method to create <see cref="Robot"/> object.
      /// </summary>
      /// <param name="boundaries">Coordinates of robot's boundary points (4 corners).</param>
      /// <returns>created instance of Robot</returns>
      public Robot CreateRobot(List<Coordinates> boundaries)
      {
         if (boundaries == null)
            throw new ArgumentNullException("boundaries");

         _robot = new Robot(boundaries);
         _robot.Project = this;
         return _robot;
      }

      #region robot

      /// <summary>
      /// Gets the robot.
      /// </summary>
      /// <value>The robot.</value>
      public virtual Robot Robot
      {
         get
         {
            return _robot;
         }
      }
      #endregion
      #region ProjectLocation

      /// <summary>
      /// Gets or sets the project location.
      /// </summary>
      /// <value>The project location.</value>
      public virtual string ProjectLocation
      {
         get { return _projectLocation; }
         set { _projectLocation = value; }
      }
      #endregion

      #region post run report loaded

      /// <summary>
      /// Gets or sets a value indicating whether [post run report loaded].
      /// </summary>
      /// <value>
      /// <c>true</c> if [post run report loaded]; otherwise, <c>false</c>.
      /// </value>
      public virtual bool PostRunReportLoaded
      {
         get { return _postRunReportLoaded; }
         set { _postRunReportLoaded = value; }
      }
      #endregion

      #region functional area

      /// <summary>
      /// Gets the read only collection of functional areas, defined in given project.
      /// </summary>
      /// <value>The read only collection of <see cref="FunctionalArea"/> objects.</value>
      public ReadOnlyCollection<FunctionalArea> FunctionalAreas
      {
         get
         {
            return _functionalAreas.AsReadOnly();
         }
      }
      #endregion

      #region project with mixes and multidispensing-flag

      /// <summary>
      /// Gets or sets a value indicating whether this instance is multidispensing.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is multidispensing; otherwise, <c>false</c>.
      /// </value>
      public bool IsMultidispensing
      {
         get { return _isMultidispensing; }
         set { _isMultidispensing = value; }
      }
      #endregion
      #region pathfindingAlgorithm

      /// <summary>
      /// Gets or sets if pathfindingAlgorithm should be used.
      /// </summary>
      /// <value>
      ///   True or false, if pathfindingAlgorithm should be used.
      /// </value>
      public bool ShouldUsePathfinderAlgorithm
      {
         get { return _shouldUsePathfinderAlgorithm; }
         set { _shouldUsePathfinderAlgorithm = value; }
      }
      #endregion

      #region levelsensingForDefinedWells

      /// <summary>
      /// Gets or sets if levelsensing for defined wells is enabled and should be used.
      /// </summary>
      /// <value>
      ///   True if levelsensing for defined wells should be used, false otherwise.
      /// </value>
      public bool ShouldUseLevelsensingForDefinedWells
      {
         get { return _shouldUseLevelsensingForDefinedWells; }
         set { _shouldUseLevelsensingForDefinedWells = value; }
      }
      #endregion

      #region dynamic management of functional areas

      /// <summary>
      /// Adds the specified functional area.
      /// </summary>
      /// <param name="area">The area.</param>
      public void AddFunctionalArea(FunctionalArea area)
      {
         // Only one area per exact runtime type is allowed. The CreateFunctionalArea factories do
         // not perform this check.
         if (ListCompareTools.ContainsExactly(_functionalAreas, area.GetType()))
            throw new ArgumentException("Functional area to add already exists.");
         _functionalAreas.Add(area);
      }

      /// <summary>
      /// Factory method to create new functional area and put it into project.
      /// Returns the newly created functional area.
      /// </summary>
      /// <typeparam name="T">type of functional area to create</typeparam>
      /// <returns>newly created functional area of type T</returns>
      public T CreateFunctionalArea<T>() where T : FunctionalArea, new()
      {
         T result = new T();
         result.Project = this;
         // A display name set by the constructor of T is kept. Otherwise the type name is used.
         if (result.DisplayName == null)
         {
            result.DisplayName = typeof(T).Name;
         }
         _functionalAreas.Add(result);

         return result;
      }

      /// <summary>
      /// Factory method to create new functional area [of the right concrete type!] and put it into project.
      /// Returns the newly created functional area.
      /// </summary>
      /// <param name="functionalArea">functional area to derive from</param>
      /// <returns>newly created functional area of same concrete type</returns>
      public virtual FunctionalArea CreateFunctionalArea(FunctionalArea functionalArea)
      {
         // The clone starts without positions and belongs to this project, so positions of the
         // template area are not shared.
         var result = functionalArea.Clone() as FunctionalArea;
         result.ClearAllPositions();
         result.Project = this;
         _functionalAreas.Add(result);

         return result;
      }

      /// <summary>
      /// Factory method to create new functional area [of the right concrete type!] and put it into project.
      /// Returns the newly created functional area.
      /// </summary>
      /// <param name="functionalAreaType">functional area type to derive from</param>
      /// <returns>newly created functional area of same concrete type</returns>
      public virtual FunctionalArea CreateFunctionalArea(Type functionalAreaType)
      {
         // The type needs a public parameterless constructor and must derive from FunctionalArea.
         // Otherwise the null result makes the clone call throw.
         var functionalAreaToCreate = Activator.CreateInstance(functionalAreaType) as FunctionalArea;

         return CreateFunctionalArea(functionalAreaToCreate);
      }

      /// <summary>
      /// Removes functional area.
      /// </summary>
      /// <param name="areaToRemove">functional area to remove</param>
      public virtual void RemoveFunctionalArea(FunctionalArea areaToRemove)
      {
         // Positions are copied first because RemovePosition changes the live collection. If any
         // position cannot be removed, the positions removed before it stay removed and the area
         // stays in the project.
         var positionsToRemove = new List<Position>(areaToRemove.Positions);
         foreach (Position position in positionsToRemove)
         {
            if (areaToRemove.IsRemovePositionPossible(position))
            {
               areaToRemove.RemovePosition(position);
            }
            else
            {
               throw new RemoveFunctionalAreaException("removeNotPossible");
            }
         }
         _functionalAreas.Remove(areaToRemove);
      }

      /// <summary>
      /// Finds a functional area.
      /// </summary>
      /// <typeparam name="T">type of functional area to search</typeparam>
      /// <returns>found <see cref="FunctionalArea"/> object of type T</returns>
      public virtual T FindFunctionalArea<T>() where T : FunctionalArea
      {
         // Only the exact type matches; an area of a subclass of T is not found.
         FunctionalArea result = _functionalAreas
             .Where(area => area.GetType() == typeof(T))
             .FirstOrDefault();

         return result as T;
      }

      /// <summary>
      /// Finds functional area.
      /// </summary>
      /// <param name="functionalArea">Functional area whose position needs to be checked. (No problem, if position doesn't exist)</param>
      /// <returns>Functional Area, which is compatible to the positions possible mapping.</returns>
      public virtual FunctionalArea FindFunctionalArea(FunctionalArea functionalArea)
      {
         var searchedFunctionalArea = (from f in _functionalAreas
                                       where (f.GetType() == functionalArea.GetType())
                                       select f).FirstOrDefault();

         return searchedFunctionalArea;
      }

      /// <summary>
      /// Finds functional area.
      /// </summary>
      /// <param name="functionalAreaType">Functional area type to be found.</param>
      /// <returns>Functional Area, which is compatible to the positions possible mapping.</returns>
      public virtual FunctionalArea FindFunctionalArea(Type functionalAreaType)
      {
         var searchedFunctionalArea = (from f in _functionalAreas
                                       where (f.GetType() == functionalAreaType)
                                       select f).FirstOrDefault();

         return searchedFunctionalArea;
      }

      /// <summary>
      /// Finds the functional area for position.
      /// </summary>
      /// <param name="position">The position.</param>
      /// <returns></returns>
      public virtual FunctionalArea FindFunctionalAreaForPosition(Position position)
      {
         var searchedFunctionalArea = (from f in _functionalAreas
                                       where f.Positions.Contains(position)
                                       select f).FirstOrDefault();
         return searchedFunctionalArea;
      }

      /// <summary>
      /// Gets the IAddPlateRules.
      /// </summary>
      /// <value>The IAddPlateRules.</value>
      public virtual IAddPlateRules AddPlateRules
      {
         get
         {
            return null;
         }
      }

      /// <summary>
      /// Gets the IRemovePlateRules.
      /// </summary>
      /// <value>The IRemovePlateRules.</value>
      public virtual IRemovePlateRules RemovePlateRules
      {
         get
         {
            return null;
         }
      }

      /// <summary>
      /// Gets all existing FunctionalArea.
      /// </summary>
      /// <value>Association list.</value>
      public virtual ReadOnlyCollection<FunctionalArea> AllExistingFunctionalAreas
      {
         get
         {
            return null;
         }
      }

      /// <summary>
      /// Gets the IAddFunctionalAreaRules.
      /// </summary>
      /// <value>The IAddFunctionalAreaRules.</value>
      public virtual IAddFunctionalAreaRules AddFunctionalAreaRules
      {
         get
         {
            return null;
         }
      }

      /// <summary>
      /// Gets the IRemoveFunctionalAreaRules.
      /// </summary>
      /// <value>The IRemoveFunctionalAreaRules.</value>
      public virtual IRemoveFunctionalAreaRules RemoveFunctionalAreaRules
      {
         get
         {
            return null;
         }
      }
      #endregion

      #region fluid transports

      /// <summary>
      /// Registers the fluid transport.
      /// </summary>
      /// <param name="transportToRegister">The transport to register.</param>
      public void RegisterFluidTransport(FluidTransport transportToRegister)
      {
         lock (_fluidTransports)
         {
            _fluidTransports.Add(transportToRegister);
         }
      }

      /// <summary>
      /// Checks for cyclic transports.
      /// </summary>
      /// <param name="transportToCheck">The transport to check.</param>
      /// <exception cref="CyclicTransportException"></exception>
      private void CheckForCyclicTransports(FluidTransport transportToCheck)
      {
         // Walks back through the incoming transports of the source. It throws if the new
         // transport's target already feeds, directly or indirectly, into that source.
         if (FindTargetInPredecessors(transportToCheck, transportToCheck.Target))
            throw new CyclicTransportException(transportToCheck.ToString());
      }

      /// <summary>
      /// Finds the target in predecessors.
      /// </summary>
      /// <param name="transport">The transport.</param>
      /// <param name="target">The target.</param>
      /// <returns></returns>
      private bool FindTargetInPredecessors(FluidTransport transport, ITransportTarget target)
      {
         ReadOnlyCollection<FluidTransport> predecessorTransports =
             transport.Source.FindFluidTransports(FluidTransportDirection.Incoming);
         bool booFoundCyclicTarget = false;

         foreach (FluidTransport predecessorTransport in predecessorTransports)
         {
            if (predecessorTransport.Source == target)
            {
               booFoundCyclicTarget = true;
               break;
            }
            booFoundCyclicTarget = FindTargetInPredecessors(predecessorTransport, target);
            if (booFoundCyclicTarget)
               break;
         }
         return booFoundCyclicTarget;
      }

      /// <summary>
      /// Unregisters the fluid transport.
      /// </summary>
      /// <param name="transportToUnregister">The transport to unregister.</param>
      public void UnregisterFluidTransport(FluidTransport transportToUnregister)
      {
         lock (_fluidTransports)
         {
            _fluidTransports.Remove(transportToUnregister);
         }
      }

      /// <summary>
      /// Gets the read only collection of fluid transports, defined for given project.
      /// </summary>
      /// <value>The read only collection of <see cref="FluidTransport"/> objects.</value>
      public ReadOnlyCollection<FluidTransport> FluidTransports
      {
         get
         {
            return _fluidTransports.AsReadOnly();
         }
      }

      /// <summary>
      /// Gets the sorted read only collection of fluid transports, defined for given project.
      /// </summary>
      /// <value>The read only collection of <see cref="FluidTransport"/> objects.</value>
      public ReadOnlyCollection<FluidTransport> SortedFluidTransports
      {
         get
         {
            // The sorter is chosen by the "SortedTransports" app setting. A missing key or any
            // value other than "2" uses SortedTransports1. A new sorter must get its own branch
            // here.
            string selectedSortedTransports = "1";

            if (ConfigurationManager.AppSettings.AllKeys.Contains("SortedTransports"))
            {
               selectedSortedTransports = ConfigurationManager.AppSettings["SortedTransports"];
            }

            if (selectedSortedTransports == "1")
            {
               var sW = new SortedTransports1();
               return sW.GetSortedFluidTransports(this);
            }
            if (selectedSortedTransports == "2")
            {
               var sW = new SortedTransports2();
               return sW.GetSortedFluidTransports(this);
            }

            var sorter = new SortedTransports1();
            return sorter.GetSortedFluidTransports(this);
         }
      }

      /// <summary>
      /// Finds the fluid transports for position.
      /// </summary>
      /// <param name="positionToFind">The position to find.</param>
      /// <param name="direction">The direction to find.</param>
      /// <returns>List of <see cref="FluidTransport"/> objects</returns>
      public ReadOnlyCollection<FluidTransport> FindFluidTransportsForPosition(Position positionToFind, FluidTransportDirection direction)
      {
         var searchedFluidTransports = new List<FluidTransport>();

         if ((direction == FluidTransportDirection.Both) || (direction == FluidTransportDirection.Incoming))
         {
            lock (_fluidTransports)
            {
               foreach (FluidTransport ft in _fluidTransports)
               {
                  if (ft.Target != null)
                  {
                     foreach (Content content in ft.Target.ContentList)
                     {
                        // A transport is added once for each matching content. A target with
                        // several contents at the same position yields duplicate entries in the
                        // result.
                        if ((content != null) && (content.Well.Position == positionToFind))
                        {
                           searchedFluidTransports.Add(ft);
                        }
                     }
                  }
               }
            }
         }

         if ((direction == FluidTransportDirection.Both) || (direction == FluidTransportDirection.Outgoing))
         {
            lock (_fluidTransports)
            {
               foreach (FluidTransport ft in _fluidTransports)
               {
                  if (ft.Source != null)
                  {
                     foreach (Content content in ft.Source.ContentList)
                     {
                        if ((content != null) && (content.Well.Position == positionToFind))
                           searchedFluidTransports.Add(ft);
                     }
                  }
               }
            }
         }

         return searchedFluidTransports.AsReadOnly();
      }

      /// <summary>
      /// Finds the fluid transports for content
      /// </summary>
      /// <param name="contentToFind">The content to find.</param>
      /// <param name="direction">The direction to find.</param>
      /// <returns></returns>
      public ReadOnlyCollection<FluidTransport> FindFluidTransportsForContent(Content contentToFind, FluidTransportDirection direction)
      {
         var searchedFluidTransports = new List<FluidTransport>();

         if ((direction == FluidTransportDirection.Both) || (direction == FluidTransportDirection.Incoming))
         {
            lock (_fluidTransports)
            {
               foreach (FluidTransport ft in _fluidTransports)
               {
                  // For aggregates, the matching sub-transports are returned instead of the
                  // aggregate itself. Non-aggregate transports are matched through their content
                  // lists.
                  if (ft is FluidTransportAggregate)
                  {
                     var transportsFromAggregate = (ft as FluidTransportAggregate).AggregatedFluidTransports;
                     var searchedTransportsFromAggregate = transportsFromAggregate.Where(subTransport => subTransport.Target == contentToFind).ToList();
                     searchedFluidTransports.AddRange(searchedTransportsFromAggregate);
                  }
                  else if (ft.Target != null)
                  {
                     foreach (Content content in ft.Target.ContentList)
                     {
                        if ((content != null) && (content == contentToFind))
                        {
                           searchedFluidTransports.Add(ft);
                        }
                     }
                  }
               }
            }
         }

         if ((direction == FluidTransportDirection.Both) || (direction == FluidTransportDirection.Outgoing))
         {
            lock (_fluidTransports)
            {
               foreach (FluidTransport ft in _fluidTransports)
               {
                  if (ft is FluidTransportAggregate)
                  {
                     var transportsFromAggregate = (ft as FluidTransportAggregate).AggregatedFluidTransports;
                     var searchedTransportsFromAggregate = transportsFromAggregate.Where(subTransport => subTransport.Source == contentToFind).ToList();
                     searchedFluidTransports.AddRange(searchedTransportsFromAggregate);
                  }
                  else if (ft.Source != null)
                  {
                     lock (_fluidTransports)
                     {
                        foreach (Content content in ft.Source.ContentList)
                        {
                           if ((content != null) && (content == contentToFind))
                              searchedFluidTransports.Add(ft);
                        }
                     }
                  }
               }
            }
         }

         return searchedFluidTransports.AsReadOnly();
      }

      /// <summary>
      /// Finds the fluid transports for position group.
      /// </summary>
      /// <param name="group">The group.</param>
      /// <param name="direction">The direction.</param>
      /// <returns></returns>
      public ReadOnlyCollection<FluidTransport> FindFluidTransportsForPositionGroup(PositionGroup group, FluidTransportDirection direction)
      {
         // A transport that is both incoming and outgoing for the group (source and target equal)
         // is collected once because of the set. The order of the returned list is not defined.
         var uniqueFluidTransports = new HashSet<FluidTransport>();

         if ((direction == FluidTransportDirection.Incoming) || (direction == FluidTransportDirection.Both))
         {
            if (group is ITransportTarget)
            {
               ReadOnlyCollection<FluidTransport> addedTransports = FindFluidTransportsForTarget(group as ITransportTarget);
               foreach (FluidTransport ft in addedTransports)
                  uniqueFluidTransports.Add(ft);
            }
         }
         if ((direction == FluidTransportDirection.Outgoing) || (direction == FluidTransportDirection.Both))
         {
            if (group is ITransportSource)
            {
               ReadOnlyCollection<FluidTransport> addedTransports = FindFluidTransportsForSource(group as ITransportSource);
               foreach (FluidTransport ft in addedTransports)
                  uniqueFluidTransports.Add(ft);
            }
         }
         return uniqueFluidTransports.ToList().AsReadOnly();
      }

      /// <summary>
      /// Finds the fluid transports for plate.
      /// </summary>
      /// <param name="plate">The plate.</param>
      /// <param name="direction">The direction.</param>
      /// <returns></returns>
      public ReadOnlyCollection<FluidTransport> FindFluidTransportsForPlate(Plate plate, FluidTransportDirection direction)
      {
         var searchedFluidTransports = new List<FluidTransport>();

         lock (_fluidTransports)
         {
            foreach (FluidTransport ft in _fluidTransports)
            {
               ITransportSource source = ft.Source;
               ITransportTarget target = ft.Target;
               if ((direction == FluidTransportDirection.Incoming) || (direction == FluidTransportDirection.Both))
               {
                  // Only the first content of the target or source decides which plate a transport
                  // belongs to. This assumes every content of one side sits on the same plate. A
                  // null target or source throws here.
                  if (target.ContentList.Count >= 1)
                  {
                     Content content = target.ContentList[0];
                     Position position = content.Well.Position;

                     // With direction Both, a transport whose source and target are on the same plate
                     // is added twice.
                     if (position.Plate == plate)
                     {
                        searchedFluidTransports.Add(ft);
                     }
                  }
               }

               if ((direction == FluidTransportDirection.Outgoing) || (direction == FluidTransportDirection.Both))
               {
                  if (source.ContentList.Count >= 1)
                  {
                     Content content = source.ContentList[0];
                     Position position = content.Well.Position;

                     if (position.Plate == plate)
                     {
                        searchedFluidTransports.Add(ft);
                     }
                  }
               }
            }
         }
         return searchedFluidTransports.AsReadOnly();
      }

      /// <summary>
      /// Finds the fluid transports for source.
      /// </summary>
      /// <param name="source">The source.</param>
      /// <returns></returns>
      public ReadOnlyCollection<FluidTransport> FindFluidTransportsForSource(ITransportSource source)
      {
         List<FluidTransport> fluidTransports;
         lock (_fluidTransports)
         {
            fluidTransports = new List<FluidTransport>(_fluidTransports.Where(transport => transport.Source == source));
         }
         return fluidTransports.AsReadOnly();
      }

      /// <summary>
      /// Finds the fluid transports for target.
      /// </summary>
      /// <param name="target">The target.</param>
      /// <returns></returns>
      public ReadOnlyCollection<FluidTransport> FindFluidTransportsForTarget(ITransportTarget target)
      {
         List<FluidTransport> fluidTransports;
         lock (_fluidTransports)
         {
            fluidTransports = new List<FluidTransport>(_fluidTransports.Where(transport => transport.Target == target));
         }
         return fluidTransports.AsReadOnly();
      }

      /// <summary>
      /// Finds all <param name="target" /> ---> <param name="source" /> transports.
      /// </summary>
      /// <param name="source">The source.</param>
      /// <param name="target">The target.</param>
      /// <returns>Collection of transports.</returns>
      public ReadOnlyCollection<FluidTransport> FindFluidTransportsForSourceAndTarget(ITransportSource source, ITransportTarget target)
      {
         List<FluidTransport> fluidTransports;
         lock (_fluidTransports)
         {
            fluidTransports = new List<FluidTransport>(_fluidTransports.Where(transport => (transport.Source == source) && (transport.Target == target)));
         }
         return fluidTransports.AsReadOnly();
      }

      /// <summary>
      /// Gets the fluid transport direction for given model base.
      /// </summary>
      /// <param name="transport">The transport.</param>
      /// <param name="modelBase">The model base.</param>
      /// <returns></returns>
      public FluidTransportDirection GetFluidTransportDirectionForBaseObject(FluidTransport transport, ModelBase modelBase)
      {
         if ((modelBase is Position) || (modelBase is Content))
         {
            foreach (Content content in transport.Source.ContentList)
            {
               if ((modelBase is Position) && (content != null) && (content.Well.Position == modelBase as Position))
               {
                  return FluidTransportDirection.Outgoing;
               }
               if ((modelBase is Content) && (content != null) && (content == modelBase as Content))
               {
                  return FluidTransportDirection.Outgoing;
               }
            }

            foreach (Content content in transport.Target.ContentList)
            {
               if ((modelBase is Position) && (content != null) && (content.Well.Position == modelBase as Position))
               {
                  return FluidTransportDirection.Incoming;
               }
               if ((modelBase is Content) && (content != null) && (content == modelBase as Content))
               {
                  return FluidTransportDirection.Incoming;
               }
            }
         }
         else if (modelBase is PositionGroup)
         {
            if (transport.Source == modelBase)
               return FluidTransportDirection.Outgoing;
            if (transport.Target == modelBase)
               return FluidTransportDirection.Incoming;
         }
         // Covers a sample that feeds a reaction definition whose dilution content is not listed
         // in the content lists checked above.
         if ((transport.Source is Sample) && (transport.Target is ReactionDefinition) &&
            (modelBase is DilutionContent))
         {
            return FluidTransportDirection.Incoming;
         }
         return FluidTransportDirection.Unknown;
      }

      /// <summary>
      /// Finds all ReactionDefinitions for which events rely on the PositionGroup of the Source
      /// </summary>
      /// <param name="positionGroup"></param>
      /// <returns>Readonly collection of all ReactionDefinitions</returns>
      public ReadOnlyCollection<ReactionDefinition> FindReactionsForSourcePositionGroup(PositionGroup positionGroup)
      {
         List<ReactionDefinition> foundReactions = new List<ReactionDefinition>();
         lock (_fluidTransports)
         {
            foreach (FluidTransport transport in _fluidTransports)
            {
               // Each reaction definition appears only once, even when several transports lead to
               // it.
               if ((transport.Source == positionGroup) && (transport.Target is ReactionDefinition) && !(foundReactions.Contains(transport.Target)))
               {
                  foundReactions.Add(transport.Target as ReactionDefinition);
               }
            }
         }
         return foundReactions.AsReadOnly();
      }

      /// <summary>
      /// Finds all Samples with the SampleID ``sampleId``
      /// </summary>
      /// <param name="sampleId"></param>
      /// <returns>ReadOnlyCollection of all Samples with the SampleID ``sampleId``</returns>
      public ReadOnlyCollection<Sample> FindSamplesForSampleID(string sampleId)
      {
         List<Sample> foundSamples = new List<Sample>(); ;

         var sampleArea = this.FindFunctionalArea<SampleArea>();
         // An empty collection, never null, is returned when there is no sample area or it holds
         // no contents.
         if (sampleArea == null || sampleArea.ContentList == null || sampleArea.ContentList.Count < 1)
            return foundSamples.AsReadOnly();

         IEnumerable<Sample> foundTubes =
            from content in sampleArea.ContentList
            where (content is Sample) && ((Sample)content).Id == sampleId
            select content as Sample;

         foundSamples = new List<Sample>(foundTubes);

         return foundSamples.AsReadOnly();
      }
      #endregion
      #region validation

      /// <summary>
      /// Gets the validation engine using ValidationFactory of product specific project class.
      /// </summary>
      /// <returns><see cref="Validator"/> object</returns>
      public virtual Draviza.Piro.Domain.Validation.Validator GetValidationEngine()
      {
         var engine = Draviza.Piro.Domain.Validation.Validator.Instance;
         engine.Project = this;
         return engine;
      }

      /// <summary>
      /// Registers the validation message.
      /// </summary>
      /// <param name="validationMessage">The validation message.</param>
      /// <param name="modelObject">The model object.</param>
      public void RegisterValidationMessage(ValidationMessage validationMessage, ModelBase modelObject)
      {
         // Clones never register messages, so validating a copy cannot leave messages keyed to
         // objects outside the project.
         if (modelObject.IsClone)
            return;

         List<ValidationMessage> validationMessages;
         lock (_validationMessageDict)
         {
            if (_validationMessageDict.ContainsKey(modelObject))
            {
               validationMessages = _validationMessageDict[modelObject];
               Notification validationToken = validationMessage.NotificationToken;
               // A message with the same token for the same model object is ignored. Messages
               // differing only in field or type are still treated as duplicates. The comparison
               // uses validationMessage.ModelObject, which may differ from the modelObject used as
               // the key.
               int alreadyContainedValidationCount =
                   validationMessages.Where(
                       nm =>
                       nm.NotificationToken == validationToken && nm.ModelObject == validationMessage.ModelObject).
                       Count();
               if (alreadyContainedValidationCount > 0)
                  return;
               _validationMessageDict[modelObject].Add(validationMessage);
            }
            else
            {
               validationMessages = new List<ValidationMessage>();
               validationMessages.Add(validationMessage);
               _validationMessageDict.Add(modelObject, validationMessages);
            }
         }
      }

      /// <summary>
      /// Registers the validation messages.
      /// </summary>
      /// <param name="messages">The messages.</param>
      /// <param name="modelObject">The model object.</param>
      public void RegisterValidationMessages(List<ValidationMessage> messages, ModelBase modelObject)
      {
         lock (_validationMessageDict)
         {
            // Each call to RegisterValidationMessage takes the same lock again. This works because
            // Monitor locks are reentrant on the same thread.
            foreach (ValidationMessage msg in messages)
            {
               RegisterValidationMessage(msg, modelObject);
            }
         }
      }

      /// <summary>
      /// Unregisters the validation message.
      /// </summary>
      /// <param name="notification">The notification.</param>
      /// <param name="modelObject">The model object.</param>
      public void UnregisterValidationMessage(Notification notification, ModelBase modelObject)
      {
         lock (_validationMessageDict)
         {
            if (modelObject.IsClone)
               return;
            if (!_validationMessageDict.ContainsKey(modelObject))
               return;
            // Removes only the first message with this token. Further messages with the same token
            // stay registered.
            var messageToRemove = _validationMessageDict[modelObject].Where(vm => vm.NotificationToken == notification).FirstOrDefault();
            if (messageToRemove != null)
               _validationMessageDict[modelObject].Remove(messageToRemove);
         }
      }

      /// <summary>
      /// Unregisters the validation messages for a specific type.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      public void UnregisterValidationMessages<T>()
      {
         lock (_validationMessageDict)
         {
            var keysToDelete = new List<ModelBase>();
            foreach (ModelBase dictKey in _validationMessageDict.Keys)
            {
               // Uses an is test, so messages for types derived from T are removed as well.
               // FindValidationMessages<T> matches only the exact type.
               if (dictKey is T)
               {
                  keysToDelete.Add(dictKey);
               }
            }
            foreach (ModelBase dictKey in keysToDelete)
            {
               _validationMessageDict.Remove(dictKey);
            }
         }
      }

      /// <summary>
      /// Unregisters all validation messages for model except.
      /// </summary>
      /// <param name="message">The message.</param>
      /// <param name="modelObject">The model object.</param>
      public void UnregisterAllValidationMessagesForModelExcept(ValidationMessage message, ModelBase modelObject)
      {
         lock (_validationMessageDict)
         {
            if (modelObject.IsClone || !_validationMessageDict.ContainsKey(modelObject))
               return;
            // Keeps the given message's token. It removes every other message on the same field
            // for this object.
            List<ValidationMessage> generalMessagesThatShouldBeDeleted = _validationMessageDict[modelObject].Where(m => (m.Field == message.Field) && (m.NotificationToken != message.NotificationToken)).ToList();
            foreach (var generalMessage in generalMessagesThatShouldBeDeleted)
            {
               _validationMessageDict[modelObject].Remove(generalMessage);
            }
         }
      }

      /// <summary>
      /// Unregisters all validation messages except the one given.
      /// </summary>
      /// <param name="message">The message.</param>
      public void UnregisterAllValidationMessagesExcept(ValidationMessage message)
      {
         lock (_validationMessageDict)
         {
            ModelBase modelObject = message.ModelObject;
            if (modelObject.IsClone)
               return;
            List<ModelBase> allModelObjects = _validationMessageDict.Keys.ToList();
            foreach (ModelBase model in allModelObjects)
            {
               // Every key other than the message's own model object is dropped completely. The
               // checks inside the else branch apply only to the own object.
               if ((model != message.ModelObject) && _validationMessageDict.ContainsKey(model))
               {
                  _validationMessageDict.Remove(model);
               }
               else
               {
                  List<ValidationMessage> allMessagesForCurrentModel = _validationMessageDict[model].ToList();
                  foreach (ValidationMessage msg in allMessagesForCurrentModel)
                  {
                     // A message on the own object is removed when its field, token or type differs
                     // from the kept message.
                     if ((msg.Field != message.Field) || (msg.NotificationToken != message.NotificationToken) || (msg.NotificationType != message.NotificationType))
                        _validationMessageDict[model].Remove(msg);
                  }
               }
            }
         }
      }


      /// <summary>
      /// Unregisters all validation messages except the ones given.
      /// </summary>
      /// <param name="messagesToKeep">The messages to keep.</param>
      public void UnregisterAllValidationMessagesExcept(IList<ValidationMessage> messagesToKeep)
      {
         lock (_validationMessageDict)
         {
            var modelObjects = _validationMessageDict.Keys.ToList();
            foreach (ModelBase dictKey in modelObjects)
            {
               // select all validation messages of dictionary
               var validationMessagesOfDict = messagesToKeep.Where(vm => (vm.ModelObject == dictKey) && (!vm.ModelObject.IsClone)).ToList();
               // if there are no validation messages of dict, the whole dict entry is removed
               if (validationMessagesOfDict.Count == 0)
               {
                  _validationMessageDict.Remove(dictKey);
               }
               else
               {
                  // iterate over all validation messages of dictionary, 
                  // look, if there is a validation message in messagesToKeep
                  var allMessagesOfDictKey = _validationMessageDict[dictKey].ToList();
                  foreach (ValidationMessage vmsg in allMessagesOfDictKey)
                  {
                     // Kept messages are matched by field, token and type rather than by
                     // reference. An equal new instance therefore preserves the registered one.
                     bool existsVmsgInKeepMessages = validationMessagesOfDict.Any(vm => (vm.Field == vmsg.Field) && (vm.NotificationToken == vmsg.NotificationToken) && (vm.NotificationType == vmsg.NotificationType));
                     if (!existsVmsgInKeepMessages)
                     {
                        _validationMessageDict[dictKey].Remove(vmsg);
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Unregisters the validation messages for certain field.
      /// </summary>
      /// <param name="field">The field.</param>
      /// <param name="modelObject">The model object.</param>
      public void UnregisterValidationMessagesForField(string field, ModelBase modelObject)
      {
         lock (_validationMessageDict)
         {
            if (modelObject.IsClone || !_validationMessageDict.ContainsKey(modelObject))
               return;
            List<ValidationMessage> messagesToDelete = _validationMessageDict[modelObject].Where(m => m.Field == field).ToList();
            foreach (var message in messagesToDelete)
            {
               _validationMessageDict[modelObject].Remove(message);
            }
         }
      }

      /// <summary>
      /// Unregisters the model from validation messages.
      /// </summary>
      /// <param name="modelObject">The model object.</param>
      /// <param name="leaveSticky">if set to <c>true</c> [leave sticky].</param>
      public void UnregisterModelFromValidationMessages(ModelBase modelObject, bool leaveSticky = false)
      {
         if (!modelObject.IsClone)
         {
            // ContainsKey is checked before the lock is taken, so it can race with a concurrent
            // removal.
            if (_validationMessageDict.ContainsKey(modelObject))
            {
               lock (_validationMessageDict)
               {
                  if (leaveSticky)
                  {
                     List<ValidationMessage> messagesToDelete = _validationMessageDict[modelObject].Where(vm => !vm.IsSticky).ToList();
                     foreach (var message in messagesToDelete)
                     {
                        _validationMessageDict[modelObject].Remove(message);
                     }
                     // The entry is dropped once no sticky messages remain, so an empty list is
                     // never left behind.
                     if (_validationMessageDict[modelObject].Count < 1)
                     {
                        _validationMessageDict.Remove(modelObject);
                     }
                  }
                  else
                  {
                     _validationMessageDict.Remove(modelObject);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Clears the validation messages in whole project.
      /// </summary>
      public void ClearValidationMessages()
      {
         lock (_validationMessageDict)
         {
            _validationMessageDict.Clear();
         }
      }

      /// <summary>
      /// Finds the validation messages for given model object.
      /// </summary>
      /// <param name="modelObject">The model object.</param>
      /// <returns>Read only collection of <see cref="ValidationMessage"/></returns>
      public ReadOnlyCollection<ValidationMessage> FindValidationMessages(ModelBase modelObject)
      {
         List<ValidationMessage> validationMessages = new List<ValidationMessage>();

         lock (_validationMessageDict)
         {
            if (_validationMessageDict.ContainsKey(modelObject))
            {
               // Results are ordered errors, then warnings, then infos. Messages of any other
               // NotificationType are left out of the result.
               var validationMessagesErrors = _validationMessageDict[modelObject].Where(vm => vm.NotificationType == NotificationType.Error).ToList();
               var validationMessagesWarnings = _validationMessageDict[modelObject].Where(vm => vm.NotificationType == NotificationType.Warning).ToList();
               var validationMessagesInfos = _validationMessageDict[modelObject].Where(vm => vm.NotificationType == NotificationType.Info).ToList();

               if (validationMessagesErrors.Count > 0)
               {
                  validationMessages.AddRange(validationMessagesErrors);
               }
               if (validationMessagesWarnings.Count > 0)
               {
                  validationMessages.AddRange(validationMessagesWarnings);
               }
               if (validationMessagesInfos.Count > 0)
               {
                  validationMessages.AddRange(validationMessagesInfos);
               }
            }
         }
         return validationMessages.AsReadOnly();
      }

      /// <summary>
      /// Finds the validation messages for a given type.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <returns>Read only collection of <see cref="ValidationMessage"/></returns>
      public ReadOnlyCollection<ValidationMessage> FindValidationMessages<T>()
      {
         List<ValidationMessage> validationMessages = new List<ValidationMessage>();
         List<ValidationMessage> validationMessagesForType = new List<ValidationMessage>();

         lock (_validationMessageDict)
         {
            foreach (ModelBase dictKey in _validationMessageDict.Keys)
            {
               // Matches the exact runtime type only; subclasses of T are not included.
               if (dictKey.GetType() == typeof(T))
               {
                  validationMessagesForType.AddRange(_validationMessageDict[dictKey]);
               }
            }
         }

         var validationMessagesErrors = validationMessagesForType.Where(vm => vm.NotificationType == NotificationType.Error).ToList();
         var validationMessagesWarnings = validationMessagesForType.Where(vm => vm.NotificationType == NotificationType.Warning).ToList();
         var validationMessagesInfos = validationMessagesForType.Where(vm => vm.NotificationType == NotificationType.Info).ToList();

         if (validationMessagesErrors.Count > 0)
         {
            validationMessages.AddRange(validationMessagesErrors);
         }
         if (validationMessagesWarnings.Count > 0)
         {
            validationMessages.AddRange(validationMessagesWarnings);
         }
         if (validationMessagesInfos.Count > 0)
         {
            validationMessages.AddRange(validationMessagesInfos);
         }

         return validationMessages.AsReadOnly();
      }

      /// <summary>
      /// Gets all validation messages of project.
      /// </summary>
      /// <returns>Read only collection of <see cref="ValidationMessage"/></returns>
      public ReadOnlyCollection<ValidationMessage> GetValidationMessages()
      {
         List<ValidationMessage> validationMessages = new List<ValidationMessage>();
         List<ValidationMessage> validationMessagesForType = new List<ValidationMessage>();

         lock (_validationMessageDict)
         {
            foreach (ModelBase dictKey in _validationMessageDict.Keys)
            {
               validationMessagesForType.AddRange(_validationMessageDict[dictKey]);
            }
         }

         var validationMessagesErrors = validationMessagesForType.Where(vm => vm.NotificationType == NotificationType.Error).ToList();
         var validationMessagesWarnings = validationMessagesForType.Where(vm => vm.NotificationType == NotificationType.Warning).ToList();
         var validationMessagesInfos = validationMessagesForType.Where(vm => vm.NotificationType == NotificationType.Info).ToList();

         if (validationMessagesErrors.Count > 0)
         {
            validationMessages.AddRange(validationMessagesErrors);
         }
         if (validationMessagesWarnings.Count > 0)
         {
            validationMessages.AddRange(validationMessagesWarnings);
         }
         if (validationMessagesInfos.Count > 0)
         {
            validationMessages.AddRange(validationMessagesInfos);
         }

         return validationMessages.AsReadOnly();
      }

      /// <summary>
      /// Gets all registered objects for validation.
      /// </summary>
      /// <returns>Read only collection of <see cref="ModelBase"/></returns>
      public ReadOnlyCollection<ModelBase> GetAllRegisteredObjectsForValidation()
      {
         // The key list is copied without the lock, unlike the other readers of the dictionary.
         List<ModelBase> allObjectsOfRegisteredValidationMessages =
            _validationMessageDict.Keys.ToList();

         return allObjectsOfRegisteredValidationMessages.AsReadOnly();
      }

      /// <summary>
      /// Gets a value indicating whether this instance has errors.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance has errors; otherwise, <c>false</c>.
      /// </value>
      public bool HasErrors
      {
         get
         {
            lock (_validationMessageDict)
            {
               foreach (var dictionaryKey in _validationMessageDict.Keys)
               {
                  // FindValidationMessages locks the same dictionary again, which is allowed
                  // because the lock is reentrant.
                  var messageList = FindValidationMessages(dictionaryKey);

                  foreach (var message in messageList)
                  {
                     if (message.NotificationType == NotificationType.Error)
                        return true;
                  }
               }
            }
            return false;
         }
      }
      #endregion

      #region Multidispensing

      /// <summary>
      /// Returns wether the given content is registered for multidispensing procedures.
      /// This is used for jsonDeserialisation.
      /// </summary>
      /// <param name="content">Content to check.</param>
      /// <returns>True if content type of ``content`` is registered.</returns>
      public bool IsContentRegisteredForMultidispensing(Content content)
      {
         if (_multidispensingContentTypeList.Contains(content.GetType()))
         {
            return true;
         }
         return false;
      }
      #endregion

      /// <summary>
      /// Gets a value indicating whether this instance is template.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if this instance is template; otherwise, <c>false</c>.
      /// </value>
      public bool IsTemplate
      {
         get
         {
            if (ProjectLocation == null)
            {
               return false;
            }
            // Template files are recognised only by the .pirot extension, case-insensitively.
            return ProjectLocation.ToLower().EndsWith(".pirot");
         }
      }

      /// <summary>
      /// Gets the tip info: an overview of all tip changes in project.
      /// </summary>
      /// <returns></returns>
      public ProjectTipInfo GetTipInfo()
      {
         var result = new ProjectTipInfo();
         result.Init(this);
         return result;
      }

      /// <summary>
      /// Gets or sets a value indicating whether [should force tip change].
      /// </summary>
      /// <value>
      /// 	<c>true</c> if [should force tip change]; otherwise, <c>false</c>.
      /// </value>
      public bool ShouldForceTipChange
      {
         get { return _shouldForceTipChange; }
         set { _shouldForceTipChange = value; }
      }

      /// <summary>
      /// Gets or sets a value indicating whether the project is activated for HEPA filter aspiration. 
      /// </summary>
      /// <value>
      /// 	<c>true</c> if is activated for HEPA filter aspiration; otherwise, <c>false</c>.
      /// </value>
      public bool IsHepaFilterActivated
      {
         get { return _isHepaFilterActivated; }
         set { _isHepaFilterActivated = value; }
      }

      public bool ShouldSkipMissingSamples
      {
         get { return _shouldSkipMissingSamples; }
         set { _shouldSkipMissingSamples = value; }
      }

      /// <summary>
      /// Gets or sets a value indicating whether this project can be saved.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if this project can be saved; otherwise, <c>false</c>.
      /// </value>
      public bool CanSave
      {
         get { return _canSave; }
         set { _canSave = value; }
      }

      /// <summary>
      /// Determines whether the specified model object is deleted in the project.
      /// </summary>
      /// <param name="objectToCheck">The model object to check.</param>
      /// <returns>
      /// 	<c>true</c> if the specified model object is deleted; otherwise, <c>false</c>.
      /// </returns>
      public bool IsDeleted(ModelBase objectToCheck)
      {
         // Locks the read-only wrapper that FunctionalAreas creates on each call. Another caller
         // locking FunctionalAreas gets a different object, so this lock does not exclude
         // concurrent changes.
         lock (FunctionalAreas)
         {
            foreach (FunctionalArea area in FunctionalAreas)
            {
               if (area is ContentArea)
               {
                  ContentArea contentArea = area as ContentArea;
                  // Each kind of object is looked up only in its own container. An object found in
                  // any content area counts as not deleted.
                  if (objectToCheck is PositionGroup)
                  {
                     if (contentArea.PositionGroups.Contains(objectToCheck))
                     {
                        return false;
                     }
                     continue;
                  }
                  if (objectToCheck is Content)
                  {
                     lock (contentArea.ContentList)
                     {
                        if (contentArea.ContentList.Contains(objectToCheck))
                        {
                           return false;
                        }
                     }
                     continue;
                  }
                  if (objectToCheck is MixComponent)
                  {
                     MixComponent mixComponent = objectToCheck as MixComponent;
                     // A mix component or reaction component without a parent is deleted, whatever
                     // the areas contain.
                     if (mixComponent.Mix == null)
                        return true;
                     if (mixComponent.Mix.Components.Contains(objectToCheck))
                     {
                        return false;
                     }
                     continue;
                  }
                  if (objectToCheck is ReactionComponent)
                  {
                     ReactionComponent reactionComponent = objectToCheck as ReactionComponent;
                     if (reactionComponent.Definition == null)
                        return true;
                     if (reactionComponent.Definition.Components.Contains(objectToCheck))
                     {
                        return false;
                     }
                  }
               }
            }
         }
         // Also returned when the object's kind is none of those checked above, or when the
         // project has no content areas.
         return true;
      }

      /// <summary>
      /// Gets all defined ids.
      /// </summary>
      /// <value>All defined ids.</value>
      public Dictionary<ModelBase, string> AllDefinedIds
      {
         get
         {
            var result = new Dictionary<ModelBase, string>();

            var sampleArea = this.FindFunctionalArea<Draviza.Piro.Domain.SampleArea>();
            if (sampleArea != null)
            {
               // The casts assume every content in these areas has the expected type. An object of
               // another type throws an InvalidCastException.
               foreach (Sample sample in sampleArea.ContentList)
               {
                  if (!string.IsNullOrEmpty(sample.Id))
                  {
                     result.Add(sample, sample.Id);
                  }
               }
            }

            var standardArea = this.FindFunctionalArea<Draviza.Piro.Domain.StandardArea>();
            if (standardArea != null)
            {
               foreach (StandardDefinition definition in standardArea.PositionGroups)
               {
                  // Standard groups are skipped. Only single standard definitions carry their own
                  // IDs here.
                  if (definition is StandardGroup)
                     continue;
                  if (!string.IsNullOrEmpty(definition.Id))
                  {
                     result.Add(definition, definition.Id);
                  }
               }
            }

            var diluentArea = this.FindFunctionalArea<Draviza.Piro.Domain.DiluentArea>();
            if (diluentArea != null)
            {
               foreach (Diluent diluent in diluentArea.ContentList)
               {
                  if (!string.IsNullOrEmpty(diluent.Id))
                  {
                     result.Add(diluent, diluent.Id);
                  }
               }
            }

            var reagentsArea = this.FindFunctionalArea<Draviza.Piro.Domain.ReagentsArea>();
            if (reagentsArea != null)
            {
               foreach (Reagent reagent in reagentsArea.ContentList)
               {
                  if (!string.IsNullOrEmpty(reagent.Id))
                  {
                     result.Add(reagent, reagent.Id);
                  }
               }
            }

            var mixArea = this.FindFunctionalArea<MixArea>();
            if (mixArea != null)
            {
               foreach (Mix mix in mixArea.ContentList)
               {
                  if (!string.IsNullOrEmpty(mix.Id))
                  {
                     result.Add(mix, mix.Id);
                  }
               }
            }
            return result;
         }
      }

      /// <summary>
      /// Determines whether the specified id is unique in the project.
      /// </summary>
      /// <param name="modelObject">The model object.</param>
      /// <param name="id">The id.</param>
      /// <returns>
      /// 	<c>true</c> if the specified id is unique; otherwise, <c>false</c>.
      /// </returns>
      public bool IsUniqueId(ModelBase modelObject, string id)
      {
         // IDs are compared case-insensitively, and the object's own ID is excluded by reference.
         // The map is rebuilt on every call. A null id throws.
         foreach (KeyValuePair<ModelBase, string> item in AllDefinedIds)
         {
            if ((!ReferenceEquals(item.Key, modelObject)) && (item.Value.ToLower().Equals(id.ToLower())))
            {
               return false;
            }
         }
         return true;
      }

      #region RobotExecutionInformation

      /// <summary>
      /// Adds the execution event.
      /// </summary>
      /// <param name="executionEvent">The execution event.</param>
      public void RegisterExecutionEvent(RobotExecutionBase executionEvent)
      {
         lock (_executedEvents)
         {
            if (executionEvent is RobotExecutionEvent)
            {
               // Only consecutive duplicates are collapsed, and only against the last recorded
               // event. A repeated transport command with any event in between is recorded again.
               if (_executedEvents.LastOrDefault() is RobotExecutionEvent)
               {
                  if ((_executedEvents.LastOrDefault() as RobotExecutionEvent).TransportCommand == (executionEvent as RobotExecutionEvent).TransportCommand)
                     return;
                  // Two aspirations in a row keep only the newer one, so the report shows a single
                  // aspiration step for a retried aspiration.
                  if (((_executedEvents.LastOrDefault() as RobotExecutionEvent).TransportCommand is AspirateFluidTCmd) &&
                      ((executionEvent as RobotExecutionEvent).TransportCommand is AspirateFluidTCmd))
                  {
                     var execEvent = _executedEvents.LastOrDefault();
                     _executedEvents.Remove(execEvent);
                  }

                  // This reads the last event again after the aspiration removal above. A second
                  // park command directly after a park replaces the earlier one.
                  var checkLastBuffer = _executedEvents.LastOrDefault();
                  if (checkLastBuffer != null && checkLastBuffer is RobotExecutionEvent)
                  {
                     var lastExecEvent = checkLastBuffer as RobotExecutionEvent;
                     if ((lastExecEvent.TransportCommand is ParkTCmd) &&
                        ((executionEvent as RobotExecutionEvent).TransportCommand is ParkTCmd))
                     {
                        _executedEvents.Remove(lastExecEvent);
                     }
                  }
               }
            }
            if (executionEvent is RobotNotificationEvent)
            {
               if (_executedEvents.LastOrDefault() is RobotNotificationEvent)
               {
                  RobotNotificationEvent lastNotificationEvent =
                     _executedEvents.LastOrDefault() as RobotNotificationEvent;
                  RobotNotificationEvent freshNotificationEvent = executionEvent as RobotNotificationEvent;
                  // A notification with the same code and the same additional data as the one just
                  // before it is dropped. AdditionalData is compared with ==, so the result
                  // depends on that member's equality semantics.
                  if ((lastNotificationEvent.RobotNotificationCode == freshNotificationEvent.RobotNotificationCode) &&
                     (lastNotificationEvent.AdditionalData == freshNotificationEvent.AdditionalData))
                     return;
               }
            }
            // Every event that was not rejected as a duplicate above is appended, including event
            // types that are neither execution nor notification events.
            _executedEvents.Add(executionEvent);
         }
      }

      /// <summary>
      /// Removes an execution event registered for the given basic command. Do nothing if there's no execution event for the given basic command.
      /// </summary>
      /// <param name="baseCmd"></param>
      public void DeRegisterExecutionEvent(TransportCommandBase baseCmd)
      {
         lock (_executedEvents)
         {
            // This searches from the end, so when the same command was registered more than once,
            // only the most recent event for it is removed.
            var execToRemove = _executedEvents.LastOrDefault(execEvent => ((execEvent is RobotExecutionEvent) && ((execEvent as RobotExecutionEvent).TransportCommand == baseCmd)));
            if (execToRemove != null)
            {
               _executedEvents.Remove(execToRemove);
            }
         }
      }

      /// <summary>
      /// Clears the execution events of project.
      /// </summary>
      public void ClearExecutionEvents()
      {
         lock (_executedEvents)
         {
            _executedEvents.Clear();
            // Clearing the events also marks the post-run report as not loaded, because a loaded
            // report is built from these events.
            this.PostRunReportLoaded = false;
         }
      }

      /// <summary>
      /// Gets all execution events from the loaded data file.
      /// </summary>
      /// <returns></returns>
      public IEnumerable<RobotExecutionBase> RobotExecutionEvents
      {
         // Returns the live list without taking the lock. Callers that enumerate it while events
         // are being registered can get a collection-modified exception.
         get { return _executedEvents; }
      }

      /// <summary>
      /// Unregisters the execution event (currently used for post run report).
      /// </summary>
      /// <param name="executionEvent">The execution event.</param>
      public void UnregisterExecutionEvent(RobotExecutionBase executionEvent)
      {
         lock (_executedEvents)
         {
            _executedEvents.Remove(executionEvent);
         }
      }

      /// <summary>
      /// Gets a value indicating whether this instance has post run report.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if this instance has post run report; otherwise, <c>false</c>.
      /// </value>
      public bool HasPostRunReport
      {
         get
         {
            // The report is available as soon as at least one execution event is recorded,
            // independent of PostRunReportLoaded.
            if ((_executedEvents != null) && (_executedEvents.Count > 0))
            {
               return true;
            }
            return false;
         }
      }
      #endregion

      #region levelsensing

      /// <summary>
      /// Gets or sets the number of N times, the levelsensing should be done in case of multidispensing.
      /// </summary>
      /// <value>
      /// The levelsensing n times.
      /// </value>
      public int LevelSensingNTimes
      {
         get { return _levelsensingNTimes; }
         set { _levelsensingNTimes = value; }
      }
      #endregion

      /// <summary>
      /// Gets or sets the a value indicating whether transporList is sorted manually.
      /// </summary>
      /// <value>
      ///   <c>true</c> if is transport list manually sorted; otherwise, <c>false</c>.
      /// </value>
      public bool IsTransportListManuallySorted
      {
         get { return _isTransportListManuallySorted; }
         set { _isTransportListManuallySorted = value; }
      }

      /// <summary>
      /// Gets a value indicating whether this instance is project password protected.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is password protected; otherwise, <c>false</c>.
      /// </value>
      public bool IsPasswordProtected
      {
         get
         {
            // A template counts as protected for any password that is neither null nor empty.
            return (!string.IsNullOrEmpty(TemplatePassword));
         }
      }

      /// <summary>
      /// Copies this instance to the specified target instance, i.e. deep copies all collection type fields, whereas
      /// only deeply copies other contained objects, if this is specified in the overridden method!
      /// So calling this method in an overridden method is mandatory in most cases!
      /// </summary>
      /// <param name="target">Target of the copy</param>
      public virtual void CopyTo(Project target)
      {
         // The areas, transports, events and robot are shared with the target rather than cloned.
         // Only the lists and the per-object message lists are new.
         target._robot = Robot;
         target.ProjectLocation = ProjectLocation;
         target._functionalAreas.Clear();
         foreach (FunctionalArea area in FunctionalAreas)
         {
            target._functionalAreas.Add(area);
         }

         target._fluidTransports.Clear();
         foreach (FluidTransport transport in FluidTransports)
         {
            target._fluidTransports.Add(transport);
         }

         target._validationMessageDict.Clear();
         foreach (KeyValuePair<ModelBase, List<ValidationMessage>> dictKey in _validationMessageDict)
         {
            target._validationMessageDict.Add(dictKey.Key, dictKey.Value.ToList<ValidationMessage>());
         }

         // Clearing the target events also resets its PostRunReportLoaded, which is set again from
         // this instance below.
         target.ClearExecutionEvents();
         foreach (RobotExecutionBase evt in _executedEvents)
         {
            target._executedEvents.Add(evt);
         }

         target.IsMultidispensing = IsMultidispensing;
         target.PostRunReportLoaded = PostRunReportLoaded;
         target.ShouldUsePathfinderAlgorithm = ShouldUsePathfinderAlgorithm;
         target.ShouldUseLevelsensingForDefinedWells = ShouldUseLevelsensingForDefinedWells;
         target.ShouldForceTipChange = ShouldForceTipChange;
         target.CanSave = CanSave;
         target.LevelSensingNTimes = LevelSensingNTimes;
         target.IsTransportListManuallySorted = IsTransportListManuallySorted;
         target.IsHepaFilterActivated = IsHepaFilterActivated;
         target.ShouldSkipMissingSamples = ShouldSkipMissingSamples;
         // The repository is shared rather than copied, so it still refers to the project that
         // created it.
         target._manualFluidTransportsRepository = this.ManualFluidTransportRepository;
         target._multidispensingContentTypeList = _multidispensingContentTypeList.ToList<Type>();
         target.CurrentVersion = this.CurrentVersion;
         target.TemplatePassword = this.TemplatePassword;
         this.ProjectExecutionInfo.CopyTo(target.ProjectExecutionInfo);
      }

      /// <summary>
      /// Gets the content for name.
      /// </summary>
      /// <param name="name">The name.</param>
      /// <returns></returns>
      public Content GetContentForName(string name)
      {
         foreach (FunctionalArea area in this.FunctionalAreas)
         {
            if (area is ContentArea)
            {
               foreach (Content content in (area as ContentArea).ContentList)
               {
                  if (content.DisplayName == name)
                     return content;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Gets a value indicating whether this instance has sample multidispensing enabled.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if this instance has sample multidispensing enabled; otherwise, <c>false</c>.
      /// </value>
      public bool HasSampleMultidispensingEnabled
      {
         get
         {
            ReactionArea reactionArea = this.FindFunctionalArea<ReactionArea>();
            if (reactionArea != null)
            {
               foreach (PositionGroup group in reactionArea.PositionGroups)
               {
                  // Assumes every group in the reaction area is a ReactionDefinition. Any other
                  // group causes a NullReferenceException.
                  if ((group as ReactionDefinition).IsMultidispensingReaction)
                     return true;
               }
               return false;
            }
            return false;
         }
      }

      /// <summary>
      /// Serialisation version of this project.
      /// </summary>
      public int CurrentVersion
      {
         get { return _currentVersion; }
         set { _currentVersion = value; }
      }

      /// <summary>
      /// Gets the manual fluid transport repository of this robot project.
      /// </summary>
      public ManualTransportCommandRepository ManualFluidTransportRepository
      {
         get
         {
            return this._manualFluidTransportsRepository;
         }
      }
   }
}
