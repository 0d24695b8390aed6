/*
 * Draws one fluid transport as an arrow between two well positions, choosing the endpoints from
 * whatever item is currently selected. Render calls DrawFluidTransportMain, which works out the
 * transport direction and whether each end is a single well or a whole group. DrawFluidTransport
 * then resolves the concrete source and target positions, and DrawLineWithArrow builds the
 * geometry into one reused FluidTransportVisual. The last drawn direction, types and positions are
 * kept in fields so that MarkPositions can set or clear transport flags on the position renderers
 * at the arrow's end. Invalidate and DisposeRenderer clear those flags, and cached copies of the
 * content lists let this still work when the model's lists are gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.ViewModels.Renderer.Visuals;
namespace Draviza.Piro.ViewModels.Renderer
{
	public class VisualFluidTransportRenderer : ObjectRenderer
	{
		/// <summary>
		/// Position renderers switched on by HighlightPosition; DisposeRenderer resets their
		/// IsHighlighted flag.
		/// </summary>
		private readonly List<IObjectRenderer> _tempHighlightedRenderers = new List<IObjectRenderer>();
		/// <summary>
		/// Renderers in this list are disposed together with this renderer in DisposeRenderer.
		/// </summary>
		private readonly List<IObjectRenderer> _tempGeneratedRenderers = new List<IObjectRenderer>();
		/// <summary>
		/// Arrow head length and width, both in the same units as Position.GlobalCoordinates. A
		/// group arrow places its head base at 1.5 times this length back from the tip.
		/// </summary>
		private double _arrowHeadLength = 6000;
		private double _arrowHeadWidth = 2000;
		/// <summary>
		/// Half the shaft width of a group arrow, measured perpendicular to the line on each side.
		/// </summary>
		private double _groupTransportArrowD2 = 2000;
		/// <summary>
		/// Passed as the distance argument to every FindNearestPosition(s) search in this class.
		/// </summary>
		private double _minimumDistance = 30000;
		/// <summary>
		/// Line widths are divided by the renderer's scale factors when the pens are built. The
		/// selected width is used only while IsSelected is true.
		/// </summary>
		private double _arrowLineWidth = 600;
		private double _selectedArrowLineWidth = 1500;
		private double _arrowLineStartRadius = 1000;
		private readonly FluidTransport _fluidTransport;
		/// <summary>
		/// Copies of the source and target ContentList taken at the last sync. MarkPositions falls
		/// back to them when the live list or the model end is null.
		/// </summary>
		private List<Content> _cachedSourceContentList;
		private List<Content> _cachedTargetContentList;
		/// <summary>
		/// Types, direction and positions of the last arrow that was actually drawn. MarkPositions
		/// reads them. Direction is written on every draw attempt, but the types and positions are
		/// written only when both positions resolve.
		/// </summary>
		private FluidTransportType _targetTransportType;
		private FluidTransportType _sourceTransportType;
		private FluidTransportDirection _transportDirection;
		private Position _targetPosition;
		private Position _sourcePosition;
		/// <summary>
		/// Offsets added to the source and target endpoints before any trimming. Setting either
		/// offset invalidates the renderer.
		/// </summary>
		private Point _sourceOffset;
		private Point _targetOffset;
		private ModelBase _selectedElement;
		/// <summary>
		/// Syncs the caches immediately so a later MarkPositions(false) has contents to clear even
		/// if the model's lists become null.
		/// </summary>
		public VisualFluidTransportRenderer(FluidTransport fluidTransport, IRenderer renderer)
			: base(renderer)
		{
			_fluidTransport = fluidTransport;
			SyncFluidTransportSourceAndTarget();
		}
		/// <summary>
		/// Copies the lists so that later edits to the model do not change the cache. A null source
		/// or target keeps the previous cached list rather than clearing it.
		/// </summary>
		private void SyncFluidTransportSourceAndTarget()
		{
			if (_fluidTransport.Source != null)
				_cachedSourceContentList =
					new List<Content>(_fluidTransport.Source.ContentList);
			if (_fluidTransport.Target != null)
				_cachedTargetContentList =
					new List<Content>(_fluidTransport.Target.ContentList);
		}
		public override void Render()
		{
			// Drawing is skipped unless a re-render was requested. The geometry is rebuilt before
			// base.Render runs.
			if (!NeedsReRender)
				return;
			DrawFluidTransportMain();
			base.Render();
		}
		/// <summary>
		/// A non-null SelectedElement takes precedence over the renderer's first selected item.
		/// With no selection, or with a FluidTransportsList selected, the arrow is drawn in Both
		/// mode and each end counts as a group exactly when it is a PositionGroup.
		/// </summary>
		private void DrawFluidTransportMain()
		{
			var sourceType = FluidTransportType.SingleTransport;
			var targetType = FluidTransportType.SingleTransport;
			ModelBase selectedItem;
			if (SelectedElement != null)
				selectedItem = SelectedElement;
			else
				selectedItem = Renderer.SelectedItems.FirstOrDefault();
			if (selectedItem == null
				|| selectedItem is FluidTransportsList)
			{
				if (_fluidTransport.Source is PositionGroup)
					sourceType = FluidTransportType.GroupTransport;
				else
					sourceType = FluidTransportType.SingleTransport;
				if (_fluidTransport.Target is PositionGroup)
					targetType = FluidTransportType.GroupTransport;
				else
					targetType = FluidTransportType.SingleTransport;
				_transportDirection = FluidTransportDirection.Both;
				DrawFluidTransport(sourceType, targetType, null,
					FluidTransportDirection.Both);
			}
			else
			{
				// The project decides whether this transport flows into or out of the selected
				// item. For any result other than Incoming or Outgoing, both ends stay
				// SingleTransport.
				var direction =
					Renderer.Project.GetFluidTransportDirectionForBaseObject(_fluidTransport, selectedItem);
				_transportDirection = direction;
				if (direction ==
					FluidTransportDirection.Incoming)
				{
					// Incoming cases: group to group stays group on both ends, and a group feeding
					// a selected content is drawn well to well. When no case matches, both ends
					// stay single.
					if (_fluidTransport.Source is PositionGroup
						&& selectedItem is PositionGroup)
					{
						sourceType = FluidTransportType.GroupTransport;
						targetType = FluidTransportType.GroupTransport;
					}
					else if (_fluidTransport.Source is PositionGroup
						&& selectedItem is Content)
					{
						sourceType = FluidTransportType.SingleTransport;
						targetType = FluidTransportType.SingleTransport;
					}
					else if (_fluidTransport.Source is Content
						&& selectedItem is PositionGroup)
					{
						sourceType = FluidTransportType.SingleTransport;
						// A selected ReactionDefinition with exactly one sample is drawn as a
						// single target. Any other selected group is drawn as a group target.
						if (selectedItem is ReactionDefinition
							&& ((ReactionDefinition)selectedItem).SampleCount == 1)
							targetType = FluidTransportType.SingleTransport;
						else
							targetType = FluidTransportType.GroupTransport;
					}
					else if (_fluidTransport.Source is Content
						&& selectedItem is Content)
					{
						sourceType = FluidTransportType.SingleTransport;
						targetType = FluidTransportType.SingleTransport;
					}
				}
				else if (direction ==
					FluidTransportDirection.Outgoing)
				{
					// Outgoing from a selected group is always drawn group to group, whatever the
					// target is.
					if (selectedItem is PositionGroup)
					{
						sourceType = FluidTransportType.GroupTransport;
						targetType = FluidTransportType.GroupTransport;
					}
					else if (selectedItem is Content)
					{
						// For a content inside a source group, the target counts as a group only
						// when it is a ReactionDefinition with RepeatCount above 1.
						if (_fluidTransport.Source is PositionGroup)
						{
							sourceType = FluidTransportType.SingleTransport;
							if (_fluidTransport.Target is ReactionDefinition)
							{
								var reDef = (_fluidTransport.Target as ReactionDefinition);
								if (reDef.RepeatCount > 1)
									targetType = FluidTransportType.GroupTransport;
								else
									targetType = FluidTransportType.SingleTransport;
							}
							else
								targetType = FluidTransportType.SingleTransport;
						}
						else
						{
							sourceType = FluidTransportType.SingleTransport;
							// A selected DilutionContent going to a group is drawn to a single
							// well. A group target counts as a group only when it is not a
							// single-sample ReactionDefinition.
							if (_fluidTransport.Target is PositionGroup &&
								selectedItem is DilutionContent)
								targetType = FluidTransportType.SingleTransport;
							else if (_fluidTransport.Target is Content)
								targetType = FluidTransportType.SingleTransport;
							else if (_fluidTransport.Target is ReactionDefinition)
							{
								if (((ReactionDefinition)_fluidTransport.Target).SampleCount == 1)
									targetType = FluidTransportType.SingleTransport;
								else
									targetType = FluidTransportType.GroupTransport;
							}
							else
								targetType = FluidTransportType.GroupTransport;
						}
					}
				}
				DrawFluidTransport(sourceType, targetType, selectedItem, direction);
			}
		}
		/// <summary>
		/// Resolves the source and target positions for the chosen types and direction. If either
		/// position stays null, or a nearest-pair search yields fewer than two positions, it
		/// returns without drawing and keeps the stored state. drawDottedLine and
		/// shouldMarkPosition are set only through HandleDefinitionWithDirectSampleAssociation.
		/// </summary>
		private void DrawFluidTransport(FluidTransportType sourceType,
			FluidTransportType targetType, ModelBase selectedItem, FluidTransportDirection direction)
		{
			Position sourcePosition = null;
			Position targetPosition = null;
			bool shouldMarkPosition = false;
			bool drawDottedLine = false;
			if (direction == FluidTransportDirection.Outgoing)
			{
				if (sourceType == FluidTransportType.SingleTransport)
				{
					sourcePosition = GetPositionForSelectedItem(selectedItem);
					// A selected Sample going into a storage or dilution definition targets the
					// well of the content created for that sample, instead of the nearest well.
					if (selectedItem is Sample
						&& ((_fluidTransport.Target is StorageDefinition)
						|| (_fluidTransport.Target is DilutionBase)))
					{
						targetPosition = HandleDefinitionWithDirectSampleAssociation(selectedItem, out drawDottedLine,
																					  out shouldMarkPosition);
					}
					else if (_fluidTransport.Target is PositionGroup)
					{
						if (_fluidTransport.Target is ReactionDefinition
							&& ((ReactionDefinition)_fluidTransport.Target).SampleCount == 1)
						{
							// A single-sample reaction targets the well of its first storage
							// content that has a sample.
							targetPosition =
								((ReactionDefinition)_fluidTransport.Target).StorageContentsWithSample.FirstOrDefault().Well.Position;
						}
						else
							targetPosition = sourcePosition.FindNearestPosition(_fluidTransport.Target as PositionGroup, _minimumDistance);
					}
					else if (_fluidTransport.Target is Content)
						targetPosition = ((Content)_fluidTransport.Target).Well.Position;
				}
				else if (sourceType == FluidTransportType.GroupTransport)
				{
					// Despite the local names, this search runs from the transport's Source group
					// towards its Target group. The first result becomes the source and the second
					// the target. Both ends must be PositionGroups for the casts to yield objects.
					var target = _fluidTransport.Source as PositionGroup;
					var source = _fluidTransport.Target as PositionGroup;
					var results =
						target.FindNearestPositions(source, _minimumDistance);
					if (results == null || results.Positions.Count < 2)
						return;
					sourcePosition = results.Positions[0];
					targetPosition = results.Positions[1];
				}
			}
			else if (direction == FluidTransportDirection.Incoming)
			{
				if (targetType == FluidTransportType.SingleTransport)
				{
					targetPosition = GetPositionForSelectedItem(selectedItem);
					// A storage content without a sample content gets no incoming arrow, unless
					// the source is a Mix or a Reagent.
					if (selectedItem is StorageContent
						&& ((StorageContent)selectedItem).SampleContent == null
						&& !(_fluidTransport.Source is Mix)
						&& !(_fluidTransport.Source is Reagent))
						return;
					if (selectedItem is DilutionContent)
					{
						// Diluent arrows are skipped for a dilution content that has no sample of
						// its own or that uses its originator sample.
						if ((((DilutionContent)selectedItem).Sample == null
							|| ((DilutionContent)selectedItem).UseOriginatorSample)
							&& _fluidTransport.Source is Diluent)
							return;
					}
					// For contents tied to a sample, a group source is drawn from that sample's
					// own well rather than from the nearest well in the group.
					if (selectedItem is StorageContent
						&& _fluidTransport.Source is PositionGroup)
						sourcePosition = ((StorageContent)selectedItem).SampleContent.Well.Position;
					else if (selectedItem is NormalizationContent
						&& _fluidTransport.Source is PositionGroup)
						sourcePosition = ((NormalizationContent)selectedItem).Sample.Well.Position;
					else if (selectedItem is DilutionContent
						&& _fluidTransport.Source is PositionGroup)
						sourcePosition = ((DilutionContent)selectedItem).Sample.Well.Position;
					else if (_fluidTransport.Source is PositionGroup)
						sourcePosition =
							targetPosition.FindNearestPosition(_fluidTransport.Source as PositionGroup, _minimumDistance);
					else if (_fluidTransport.Source is Content)
            {
              sourcePosition = ((Content)_fluidTransport.Source).Well.Position;
              // When a dilution content uses its originator sample, a Sample source is redirected
              // to that sample's content in the target group. This can also switch on the dotted
              // line and the position marking.
              if (selectedItem is DilutionContent && 
                ((DilutionContent)selectedItem).UseOriginatorSample &&
                _fluidTransport.Source is Sample &&
                _fluidTransport.Target is PositionGroup)
              {
                targetPosition = HandleDefinitionWithDirectSampleAssociation(_fluidTransport.Source as ModelBase, 
                  out drawDottedLine, out shouldMarkPosition);
              }
            }
				}
				else if (targetType == FluidTransportType.GroupTransport)
				{
          // Incoming group target: group to group uses the same nearest-pair search, and a content
          // source points to its nearest well in the target group.
          if (_fluidTransport.Source is PositionGroup)
					{
            var target = _fluidTransport.Source as PositionGroup;
						var source = _fluidTransport.Target as PositionGroup;
						var results =
							target.FindNearestPositions(source, _minimumDistance);
            if (results == null || results.Positions.Count < 2)
              return;
            sourcePosition = results.Positions[0];
            targetPosition = results.Positions[1];
					}
					else if (_fluidTransport.Source is Content)
					{
						sourcePosition = GetPositionForSelectedItem(_fluidTransport.Source as Content);
						targetPosition = sourcePosition.FindNearestPosition(_fluidTransport.Target as PositionGroup, _minimumDistance);
					}
				}
			}
			else if (direction == FluidTransportDirection.Both)
			{
				// Both mode covers the four group/content combinations. Any other pairing leaves a
				// position null, and nothing is drawn.
				if (_fluidTransport.Source is PositionGroup
					&& _fluidTransport.Target is PositionGroup)
				{
					var source = _fluidTransport.Source as PositionGroup;
					var target = _fluidTransport.Target as PositionGroup;
					var results =
						source.FindNearestPositions(target, _minimumDistance);
					if (results == null || results.Positions.Count < 2)
						return;
					sourcePosition = results.Positions[0];
					targetPosition = results.Positions[1];
				}
				else if (_fluidTransport.Source is PositionGroup
					&& _fluidTransport.Target is Content)
				{
					targetPosition = ((Content)_fluidTransport.Target).Well.Position;
					sourcePosition = targetPosition.FindNearestPosition(_fluidTransport.Source as PositionGroup, _minimumDistance);
				}
				else if (_fluidTransport.Source is Content
					&& _fluidTransport.Target is PositionGroup)
				{
					sourcePosition = ((Content)_fluidTransport.Source).Well.Position;
					targetPosition = sourcePosition.FindNearestPosition(_fluidTransport.Target as PositionGroup, _minimumDistance);
				}
				else if (_fluidTransport.Source is Content
					&& _fluidTransport.Target is Content)
				{
					sourcePosition = ((Content)_fluidTransport.Source).Well.Position;
					targetPosition = ((Content)_fluidTransport.Target).Well.Position;
				}
			}
			// The stored fields change only after both ends have resolved, so MarkPositions always
			// works on the last arrow that was drawn.
			if (sourcePosition == null || targetPosition == null)
				return;
			_targetTransportType = targetType;
			_sourceTransportType = sourceType;
			_targetPosition = targetPosition;
			_sourcePosition = sourcePosition;
			// Marking happens only when HandleDefinitionWithDirectSampleAssociation asked for it,
			// that is, for a ReactionDefinition target with RepeatCount above 1.
			if (shouldMarkPosition)
				MarkPositions(true);
			DrawLineWithArrow(sourcePosition, targetPosition, sourceType, targetType, direction, shouldMarkPosition, drawDottedLine);
		}
		/// <summary>
		/// Finds the well of the target definition's content that belongs to the sample. If none is
		/// found, it falls back to the group's last position and sets the out flag, which the
		/// callers use as drawDottedLine. Returning null for a filtered-out normalization sample
		/// makes the caller skip drawing.
		/// </summary>
		private Position HandleDefinitionWithDirectSampleAssociation(ModelBase selectedItem, out bool targetPositionOutOfRange, out bool shouldMarkPosition)
		{
			Position targetPosition;
			var group = _fluidTransport.Target as PositionGroup;
			var foundContents = new List<Content>().AsReadOnly();
			shouldMarkPosition = false;
			targetPositionOutOfRange = false;
			if (_fluidTransport.Target is StorageDefinition)
			{
				foundContents = (group as StorageDefinition).FindStorageContentForSample(selectedItem as Sample);
				// This is an exact type comparison, so subclasses of ReactionDefinition never set
				// the marking flag here.
				if (_fluidTransport.Target.GetType() == typeof(ReactionDefinition)
					&& ((ReactionDefinition)_fluidTransport.Target).RepeatCount > 1)
					shouldMarkPosition = true;
			}
			else if (_fluidTransport.Target is DilutionBase)
			{
				if (group is NormalizationDefinition && ((DilutionBase)(group as NormalizationDefinition))
					.IsSampleFilteredOut(selectedItem as Sample))
				{
					return null;
				}
				foundContents = (group as DilutionBase).FindContentForSample(selectedItem as Sample);
			}
			// An empty result also happens when the target is neither a storage nor a dilution
			// definition. In that case the last position is likewise used, with the out-of-range
			// flag set.
			if (foundContents.Count > 0)
				targetPosition =
					foundContents[0].Well.Position;
			else
			{
				targetPosition = group.Positions.LastOrDefault();
				targetPositionOutOfRange = true;
			}
			return targetPosition;
		}
		/// <summary>
		/// Maps a selection to a well position: a Content gives its well's position, a Position
		/// gives itself, and a StorageDefinition gives the well of its first content with a sample.
		/// Every other case returns null, and the null stops the draw in the caller.
		/// </summary>
		private Position GetPositionForSelectedItem(ModelBase selectedItem)
		{
			if (selectedItem is Content)
				return ((Content)selectedItem).Well.Position;
			if (selectedItem is Position)
				return (selectedItem as Position);
			if (selectedItem is StorageDefinition)
			{
				var foundFirstContent = (selectedItem as StorageDefinition).StorageContentsWithSample.FirstOrDefault();
				if (foundFirstContent != null)
					return foundFirstContent.Well.Position;
				else
					return null;
			}
			return null;
		}
		/// <summary>
		/// Builds the arrow geometry. The angle points from the end back towards the start, so
		/// adding radius times cos/sin moves the tip back along the line, and subtracting moves the
		/// start forward. For example, with the source at (0,0), the target at (30000,0), both ends
		/// as groups and diameters of 2000, the angle is π. The start moves to 2000, the tip to
		/// 28000, and the head base to 28000 - 9000 = 19000. The shaft edges sit at y = ±2000 and
		/// the head wings at y = ±4000.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void DrawLineWithArrow(Position sourcePosition,
			Position targetPosition, FluidTransportType sourceType, FluidTransportType targetType, FluidTransportDirection direction, bool shouldDrawGroupArrowPoint, bool drawDottedLine)
		{
			double startx = sourcePosition.GlobalCoordinates.X;
			double starty = sourcePosition.GlobalCoordinates.Y;
			double endx = targetPosition.GlobalCoordinates.X;
			double endy = targetPosition.GlobalCoordinates.Y;
			// Both allocations are cast to Well. Their diameters decide how far the ends are
			// pulled in from the well centres.
			var targetDiameter = ((Well)targetPosition.Allocation).Diameter;
			var sourceDiameter = ((Well)sourcePosition.Allocation).Diameter;
			startx += SourceOffset.X;
			starty += SourceOffset.Y;
			endx += TargetOffset.X;
			endy += TargetOffset.Y;
			var angle = Math.Atan2(starty - endy, startx - endx);
			var angleSin = Math.Sin(angle);
			var angleCos = Math.Cos(angle);
			if (sourceType == FluidTransportType.GroupTransport)
			{
				startx -= sourceDiameter * angleCos;
				starty -= sourceDiameter * angleSin;
			}
			//calculate arrow tip position
			if (targetType == FluidTransportType.GroupTransport || drawDottedLine)
			{
				// A group target stops one diameter short of the well centre, and a dotted line
				// stops at the diameter divided by 1.5. For example, a diameter of 3000 gives a
				// gap of 2000.
				double radius = targetDiameter;
				if (drawDottedLine)
					radius = targetDiameter / 1.5;
				endx += radius * angleCos;
				endy += radius * angleSin;
			}
			var startPoint = new Point(startx, starty);
			var endPoint = new Point(endx, endy);
			Point arrowBasePoint;
			Point arrowTipLeftPoint;
			Point arrowTipRightPoint;
			var arrowTipLeftBorder = new Point();
			var arrowTipRightBorder = new Point();
			var startLeftBorder = new Point();
			var startRightBorder = new Point();
			bool useTransportArrow = false;
			if (sourceType == FluidTransportType.GroupTransport
				|| targetType == FluidTransportType.GroupTransport)
			{
				arrowBasePoint = new Point(endx + ((_arrowHeadLength * 1.5) * angleCos),
										   endy + ((_arrowHeadLength * 1.5) * angleSin));
				arrowTipLeftBorder = new Point(arrowBasePoint.X + (0 - (_groupTransportArrowD2) * angleSin),
											   arrowBasePoint.Y + (0 + (_groupTransportArrowD2) * angleCos));
				arrowTipRightBorder = new Point(arrowBasePoint.X + (_groupTransportArrowD2) * angleSin,
												arrowBasePoint.Y - ((_groupTransportArrowD2) * angleCos - 0));
				arrowTipLeftPoint = new Point(arrowBasePoint.X + (0 - (_groupTransportArrowD2 + _arrowHeadWidth) * angleSin),
											  arrowBasePoint.Y + (0 + (_groupTransportArrowD2 + _arrowHeadWidth) * angleCos));
				arrowTipRightPoint = new Point(arrowBasePoint.X + (_groupTransportArrowD2 + _arrowHeadWidth) * angleSin,
											   arrowBasePoint.Y - ((_groupTransportArrowD2 + _arrowHeadWidth) * angleCos - 0));
				// With a single source, both start borders collapse onto the start point, so the
				// group polygon tapers to a point at the source.
				if (sourceType == FluidTransportType.GroupTransport)
				{
					startLeftBorder = new Point(startx + (0 - (_groupTransportArrowD2) * angleSin),
												starty + (0 + (_groupTransportArrowD2) * angleCos));
					startRightBorder = new Point(startx + (_groupTransportArrowD2) * angleSin,
												 starty - ((_groupTransportArrowD2) * angleCos - 0));
				}
				else
				{
					startLeftBorder = startPoint;
					startRightBorder = startPoint;
				}
				useTransportArrow = true;
			}
			else
			{
				// A plain arrow has a head base one head length back from the tip and wings one
				// head width on each side.
				arrowBasePoint = new Point(endx + ((_arrowHeadLength) * angleCos),
										   endy + ((_arrowHeadLength) * angleSin));
				arrowTipLeftPoint = new Point(arrowBasePoint.X + (0 - (_arrowHeadWidth) * angleSin),
											  arrowBasePoint.Y + (0 + (_arrowHeadWidth) * angleCos));
				arrowTipRightPoint = new Point(arrowBasePoint.X + (_arrowHeadWidth) * angleSin,
											   arrowBasePoint.Y - ((_arrowHeadWidth) * angleCos - 0));
			}
			FluidTransportVisual fluidTransportVisual = null;
			// An existing visual is reused. Only a newly created one is handed to the render
			// target further below.
			if (_visual == null)
			{
				fluidTransportVisual = new FluidTransportVisual();
			}
			else
			{
				fluidTransportVisual = _visual as FluidTransportVisual;
			}
			//set metadata
			fluidTransportVisual.IsSticky = true;
			fluidTransportVisual.ZIndex = 200;
			//draw the line
			Brush brush;
			Brush arrowBrush;
			// Group arrows are filled with semi-transparent gray and outlined in semi-transparent
			// black. Plain arrows are black.
			if (useTransportArrow)
			{
				brush = new SolidColorBrush(Colors.Gray);
				brush.Opacity = 0.6;
				arrowBrush = new SolidColorBrush(Colors.Black);
				arrowBrush.Opacity = 0.7;
			}
			else
			{
				brush = new SolidColorBrush(Colors.Black);
				arrowBrush = new SolidColorBrush(Colors.Black);
			}
			// pen thickens while the arrow is selected and may be dashed. pen0 keeps the normal
			// width for the end circles, and borderPen outlines the plain arrow head without the
			// dash.
			var pen = new Pen(arrowBrush,
				_arrowLineWidth / Renderer.LineScaleFactor);
			var pen0 = new Pen(arrowBrush, _arrowLineWidth / Renderer.LineScaleFactor);
			if (IsSelected)
				pen = new Pen(arrowBrush, _selectedArrowLineWidth / Renderer.SelectedLineScaleFactor);
			//for showing normalization transport is missing
			if (drawDottedLine)
			{
				// The dash pattern is applied only to pen, so only the main line or the group
				// outline is dashed. The dotted style marks a target position that was not found.
				var collection = new DoubleCollection(2);
				collection.Add(2);
				collection.Add(4);
				var dashStyle = new DashStyle();
				dashStyle.Dashes = collection;
				dashStyle.Offset = 1;
				pen.DashStyle = dashStyle;
			}
			var borderPen = new Pen(pen.Brush, _arrowLineWidth / Renderer.LineScaleFactor);
			// Frozen pens cannot be modified afterwards, as WPF Freezable requires.
			pen.Freeze();
			borderPen.Freeze();
			using (var drawingContext = fluidTransportVisual.RenderOpen())
			{
				if (useTransportArrow)
				{
					// The start dot is drawn only for a single-source group arrow that also needs
					// its positions marked.
					if (_sourceTransportType == FluidTransportType.SingleTransport)
					{
						if (shouldDrawGroupArrowPoint)
						{
							drawingContext.DrawEllipse(Brushes.Black,
								new Pen(Brushes.Black,
									(_arrowLineWidth / Renderer.LineScaleFactor)),
								new Point(startx, starty), _arrowLineStartRadius,
								_arrowLineStartRadius);
						}
					}
					// One closed polygon runs from the start along the left shaft edge, out to the
					// left wing, to the tip, and back along the right side.
					var parrowGeometry = new PathGeometry();
					PathFigure parrowHead = new PathFigure();
					parrowHead.StartPoint = startPoint;
					parrowHead.IsClosed = true;
					parrowHead.Segments.Add(new LineSegment(startLeftBorder, true));
					parrowHead.Segments.Add(new LineSegment(arrowTipLeftBorder, true));
					parrowHead.Segments.Add(new LineSegment(arrowTipLeftPoint, true));
					parrowHead.Segments.Add(new LineSegment(endPoint, true));
					parrowHead.Segments.Add(new LineSegment(arrowTipRightPoint, true));
					parrowHead.Segments.Add(new LineSegment(arrowTipRightBorder, true));
					parrowHead.Segments.Add(new LineSegment(startRightBorder, true));
					parrowGeometry.Figures.Add(parrowHead);
					drawingContext.DrawGeometry(brush, pen, parrowGeometry);
				}
				else
				{
					drawingContext.DrawLine(pen, new Point(startx, starty),
						new Point(endx, endy));
					drawingContext.DrawEllipse(brush, pen0, new Point(startx, starty),
						_arrowLineStartRadius, _arrowLineStartRadius);
					if (!drawDottedLine)
						drawingContext.DrawEllipse(brush, pen0, new Point(endx, endy),
							_arrowLineStartRadius, _arrowLineStartRadius);
					else
					{
						// The "?" is centred on the target well's own coordinates plus the target
						// offset, not on the trimmed tip. Its size is divided by the renderer's
						// ScalingFactor.
						var formattedText = new FormattedText("?",
																System.Globalization.CultureInfo.GetCultureInfo("en-us"),
																FlowDirection.LeftToRight,
																new Typeface("Verdana"),
																6000 / Renderer.ScalingFactor,
																Brushes.Black);
						formattedText.SetFontWeight(FontWeights.UltraBold);
						var fontMidPosition = new Point(targetPosition.GlobalCoordinates.X - formattedText.Width / 2.0 + TargetOffset.X,
						  targetPosition.GlobalCoordinates.Y - formattedText.Height / 2.0 + TargetOffset.Y);
						drawingContext.DrawText(formattedText, fontMidPosition);
					}
					var geometry = new PathGeometry();
					var PathFigure = new PathFigure();
					PathFigure.StartPoint = arrowTipLeftPoint;
					PathFigure.IsClosed = true;
					PathFigure.Segments.Add(new LineSegment(endPoint, true));
					PathFigure.Segments.Add(new LineSegment(arrowTipRightPoint, true));
					geometry.Figures.Add(PathFigure);
					drawingContext.DrawGeometry(brush, borderPen, geometry);
				}
			}
			fluidTransportVisual.ObjectRenderer = this;
			// A new visual replaces the null slot in the render target and is then remembered. A
			// reused visual is already in place.
			var visualRenderTarget = Renderer.RenderTarget as VisualRenderTarget;
			if (_visual == null)
			{
				visualRenderTarget.ReplaceVisual(_visual, fluidTransportVisual);
				_visual = fluidTransportVisual;
			}
		}
		/// <summary>
		/// Sets or clears the transport flag on the position renderers at the last drawn arrow's
		/// end: target wells get the outgoing flag and source wells get the incoming flag. Both
		/// mode touches nothing. A renderer is re-rendered only when its flag actually changes. The
		/// caches are resynced first so they reflect the current model.
		/// </summary>
		private void MarkPositions(bool isTransport)
		{
			SyncFluidTransportSourceAndTarget();
			if (_transportDirection == FluidTransportDirection.Outgoing)
			{
				if (_targetTransportType == FluidTransportType.SingleTransport)
				{
					if (_targetPosition != null
						&& Renderer.RendererExists(_targetPosition))
					{
						var positionRenderer = Renderer.GetObjectRenderer(_targetPosition) as VisualPositionRenderer;
						if (positionRenderer.IsOutgoingFluidTransport != isTransport)
						{
							positionRenderer.IsOutgoingFluidTransport = isTransport;
							positionRenderer.Render();
							return;
						}
					}
				}
				else if (_targetTransportType == FluidTransportType.GroupTransport)
				{
					List<Content> contents;
					if (_fluidTransport.Target == null
						|| _fluidTransport.Target.ContentList == null)
						contents = _cachedTargetContentList;
					else if (_fluidTransport.Target is ReactionDefinition)
					{
						contents = new List<Content>();
						var reDef = _fluidTransport.Target as ReactionDefinition;
						ModelBase selectedItem;
						if (SelectedElement != null)
							selectedItem = SelectedElement;
						else
							selectedItem = Renderer.SelectedItems.FirstOrDefault();
						// When a Sample is selected and the reaction repeats, only the reaction
						// contents linked to that sample are marked, not the whole reaction.
						if (selectedItem is Sample && reDef.RepeatCount > 1)
						{
							foreach (ReactionContent content in (reDef).ContentList)
								if (content.SampleContent == selectedItem)
									contents.Add(content);
						}
						else
							contents = new List<Content>(_fluidTransport.Target.ContentList);
					}
					else
						contents = new List<Content>(_fluidTransport.Target.ContentList);
					// Null contents and wells without a renderer are skipped.
					foreach (var content in contents)
					{
						if (content != null
							&& Renderer.RendererExists(content.Well.Position))
						{
							var positionRenderer = Renderer.GetObjectRenderer(content.Well.Position) as VisualPositionRenderer;
							if (positionRenderer.IsOutgoingFluidTransport != isTransport)
							{
								positionRenderer.IsOutgoingFluidTransport = isTransport;
								positionRenderer.Render();
							}
						}
					}
				}
			}
			else if (_transportDirection == FluidTransportDirection.Incoming)
			{
				if (_sourceTransportType == FluidTransportType.SingleTransport)
				{
					if (_sourcePosition != null
						&& Renderer.RendererExists(_sourcePosition))
					{
						var positionRenderer = Renderer.GetObjectRenderer(_sourcePosition) as VisualPositionRenderer;
						if (positionRenderer.IsIncomingFluidTransport != isTransport)
						{
							positionRenderer.IsIncomingFluidTransport = isTransport;
							positionRenderer.Render();
							return;
						}
					}
				}
				else if (_sourceTransportType == FluidTransportType.GroupTransport)
				{
					List<Content> contents;
					if (_fluidTransport.Source == null || _fluidTransport.Source.ContentList == null)
						contents = _cachedSourceContentList;
					else
						contents = new List<Content>(_fluidTransport.Source.ContentList);
					foreach (var content in contents)
					{
						if (content != null
							&& Renderer.RendererExists(content.Well.Position))
						{
							var positionRenderer = Renderer.GetObjectRenderer(content.Well.Position) as VisualPositionRenderer;
							if (positionRenderer.IsIncomingFluidTransport != isTransport)
							{
								positionRenderer.IsIncomingFluidTransport = isTransport;
								positionRenderer.Render();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Turns on the highlight of a position's renderer and remembers it for DisposeRenderer.
		/// Positions without a VisualPositionRenderer are ignored.
		/// </summary>
		public void HighlightPosition(Position position)
		{
			var positionRenderer = Renderer.GetObjectRenderer(position) as VisualPositionRenderer;
			if (positionRenderer != null)
			{
				positionRenderer.IsHighlighted = true;
				positionRenderer.Render();
				_tempHighlightedRenderers.Add(positionRenderer);
			}
		}
		public override ModelBase WrappedObject
		{
			get { return _fluidTransport; }
		}
		/// <summary>
		/// Order matters here. MarkPositions(false) runs after this renderer is removed but before
		/// the caches are cleared, because it may need the cached lists to find the wells to
		/// unflag. Highlights are reset without re-rendering those positions.
		/// </summary>
		public override void DisposeRenderer()
		{
			foreach (var renderer in _tempHighlightedRenderers)
			{
				if (renderer is VisualPositionRenderer)
					((VisualPositionRenderer)renderer).IsHighlighted = false;
			}
			foreach (var renderer in _tempGeneratedRenderers)
				renderer.DisposeRenderer();
			Renderer.Remove(_fluidTransport);
			MarkPositions(false);
			if (_cachedTargetContentList != null)
				_cachedTargetContentList.Clear();
			if (_cachedSourceContentList != null)
				_cachedSourceContentList.Clear();
			base.DisposeRenderer();
		}
		public override void Invalidate()
		{
			// Clearing the marks before invalidating lets the next Render set them afresh for the
			// new endpoints.
			MarkPositions(false);
			base.Invalidate();
		}
		public Point SourceOffset
		{
			get
			{
				return _sourceOffset;
			}
			set
			{
				// An unchanged value returns early, so no redundant invalidation and redraw
				// happens.
				if (_sourceOffset == value)
					return;
				_sourceOffset = value;
				Invalidate();
			}
		}
		public Point TargetOffset
		{
			get
			{
				return _targetOffset;
			}
			set
			{
				if (_targetOffset == value)
					return;
				_targetOffset = value;
				Invalidate();
			}
		}
		/// <summary>
		/// When set, this overrides the renderer's own selection both when choosing the arrow's
		/// endpoints and when marking positions.
		/// </summary>
		public ModelBase SelectedElement
		{
			get
			{
				return _selectedElement;
			}
			set
			{
				if (_selectedElement == value)
					return;
				_selectedElement = value;
				Invalidate();
			}
		}
	}
}
