/*
 * Draws a plate in a WPF visual tree and animates dragging it to an arrestor. Render redraws the
 * plate body into one reused visual: a rounded outline with a name tab below its bottom edge.
 * Under plate labeling it also draws the row and column labels into a second visual. Each visual
 * is handed to the render target when first made and redrawn in place afterwards. A drag runs
 * BeginTranslation, then mouse moves, then EndTranslation, whose 400 ms animation ends in
 * AnimXCompleted. These share a private transform, the list of carried visuals and the running
 * delta.
 */
namespace Draviza.Piro.ViewModels.Renderer
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using Draviza.Common.Texts;
	using Draviza.Common.Utils;
	using Draviza.Piro.ViewModels.Renderer.ColorManagement;
	using Draviza.Piro.Domain;

	public class VisualPlateRenderer : ObjectRenderer
	{
        private Plate _plateToRender;
		/// <summary>
		/// Visuals moved as one during a drag: the plate, its label, and its positions' and
		/// segments' visuals. BeginTranslation fills it and the end of the animation empties it.
		/// </summary>
		private List<Visuals.RobotVisual> _allVisualsOnPlate = new List<Visuals.RobotVisual>();
        private Draviza.Piro.ViewModels.Renderer.Visuals.LabelVisual _labelVisual;

		/// <summary>
		/// A private transform used only while dragging, so the offset moves the plate's visuals
		/// and not the rest of the scene; null means no drag is active.
		/// </summary>
		private TranslateTransform _translateTransformation;
		private FrameworkElement _ownerFrameworkElement;
		private DoubleAnimation _animX, _animY;
		private Point _oldMousePosition = new Point( 0.0, 0.0 );
		/// <summary>
		/// Drag offset exposed through DeltaTranslation. While the mouse drives it, it is summed
		/// from per-event mouse deltas; during the end animation it takes the transform's animated
		/// values.
		/// </summary>
		private Point _deltaTranslationPoint = new Point( 0.0, 0.0 );
		/// <summary>
		/// The target arrestor stored by EndTranslation and passed to the completed event once the
		/// animation finishes.
		/// </summary>
		private Arrestor _newArrestor;
		/// <summary>
		/// Name-tab geometry, set as a side effect of DrawPlate and read by DrawPlatePaneText; it
		/// stays zero until the first render.
		/// </summary>
		private double _platePaneWidth, _platePaneHeight;
		private double _platePaneX, _platePaneY;
		private bool _shouldShowPlateId;
		private ModuleTextsCache _moduleTexts = new ModuleTextsCache( "Piro", "VisualPlateRenderer" );

		public VisualPlateRenderer( Plate plate, IRenderer renderer )
		: base( renderer )
		{
			this._plateToRender = plate;
		}

		public bool ShouldShowPlateId
		{
			get { return this._shouldShowPlateId; }
			// Invalidating lets the next Render redraw the tab text with either the ID or the
			// display name.
			set
			{
				this._shouldShowPlateId = value;
				this.Invalidate();
			}
		}

		public override double Opacity
		{
			get
			{
				return base.Opacity;
			}
			set
			{
				// The label visual is separate from the plate visual, so it only follows the base
				// opacity when set here too.
				base.Opacity = value;
				if( this._labelVisual != null )
				{
					this._labelVisual.Opacity = value;
				}
			}
		}

		#region plate pane properties
		public double PlatePaneWidth
		{
			get { return this._platePaneWidth; }
		}

		public double PlatePaneHeight
		{
			get { return this._platePaneHeight; }
		}

		public double PlatePaneX
		{
			get { return this._platePaneX; }
		}

		public double PlatePaneY
		{
			get { return this._platePaneY; }
		}
		#endregion

		private readonly double _plateTextSize = 6500; //nm  6.5um
		private readonly double _platePaneRadius = 3500; //nm
		private readonly double _rectangleRadius = 5000; //nm

		public override void Render()
		{
			// Skipping when nothing changed avoids rebuilding both drawings on every render pass.
			if( !this.NeedsReRender ) return;

			this.DrawPlate();
			// Plates using position labeling are not labeled here; their labels come from
			// DrawPositionLabels.
			if( this._plateToRender.PlateLabelingStrategy == PlateLabelingStrategy.PlateLabeling )
			{
				this.DrawPlateLabels();
			}

			base.Render();
		}
		/// <summary>
		/// Renders the renderer of each position, then draws the position labels. The list is
		/// recreated for every position, so a marked position is still rendered in the same
		/// iteration, just after the check.
		/// </summary>
		private void DrawPositions()
		{
			IObjectRenderer positionRenderer;
			List<IObjectRenderer> positionsToReRenderGlobaly = new List<IObjectRenderer>();
			foreach( Position position in this._plateToRender.Positions )
			{
				positionRenderer = this.Renderer.GetObjectRenderer( position );
				positionsToReRenderGlobaly = new List<IObjectRenderer>();

				if( ( positionRenderer != null ) && ( positionRenderer as VisualPositionRenderer != null ) )
				{
					if( ( positionRenderer as VisualPositionRenderer ).IsMarked )
					{
						positionsToReRenderGlobaly.Add( positionRenderer );
					}
					else
					{
						positionRenderer.Render();
					}
				}

				foreach( IObjectRenderer pos in positionsToReRenderGlobaly )
				{
					pos.Render();
				}
			}

			this.DrawPositionLabels();
		}
		private void DrawPositionLabels()
		{
			if( this._plateToRender.PlateLabelingStrategy != PlateLabelingStrategy.PositionLabeling )
			{
				return;
			}

			Visuals.LabelVisual tmpLabelVisual = null;
			// Once made, the label visual is reused, so later renders redraw it in place instead
			// of adding another.
			if( this._labelVisual == null )
			{
				tmpLabelVisual = new Visuals.LabelVisual();
			}
			else
			{
				tmpLabelVisual = this._labelVisual;
			}

			DrawingContext labelDrawingContext = tmpLabelVisual.RenderOpen();
			double positionLabelX, positionLabelY;
			// Each label sits at the position's global coordinates plus that position's own
			// labeling offset, and DrawText centers it there.
			foreach( Position position in this._plateToRender.Positions )
			{
				// draw position's label
				positionLabelX = position.GlobalCoordinates.X + position.PositionLabelingInfo.Offset.X;
				positionLabelY = position.GlobalCoordinates.Y + position.PositionLabelingInfo.Offset.Y;
				this.DrawText( position.DisplayCoordinate, positionLabelX, positionLabelY, position.PositionLabelingInfo.LabelSize, labelDrawingContext );
			}

			labelDrawingContext.Close();

			VisualRenderTarget visualRenderTarget = this.Renderer.RenderTarget as VisualRenderTarget;
			// Only a newly made visual is handed to the render target; an existing one was already
			// added on its first render.
			if( this._labelVisual == null )
			{
				visualRenderTarget.ReplaceVisual( this._labelVisual, tmpLabelVisual );
				this._labelVisual = tmpLabelVisual;
			}
		}
		private void DrawPlateLabels()
		{
			// Only regular plates get row and column labels.
			if( ( this._plateToRender.PlateLabelingStrategy != PlateLabelingStrategy.PlateLabeling )
				|| ( this._plateToRender.Regularity != RegularityType.Regular ) )
			{
				return;
			}

			double plateX, plateY;
			Arrestor arr = this._plateToRender.ParentArrestor;
			// The parent arrestor's coordinates, divided by the scaling factor, are the plate's
			// origin; every label offset below is added to it.
			plateX = ( ( arr.Coordinates.X / this.Renderer.ScalingFactor ) );
			plateY = ( ( arr.Coordinates.Y / this.Renderer.ScalingFactor ) );

			// Labels are placed from position (0,0); without it, or without its allocation for
			// relative placement, they are not drawn.
			Position originPosition = this._plateToRender.GetPositionAt( 0, 0 );
			if( ( originPosition == null )
				|| ( ( this._plateToRender.PlateLabelingInfo.PlateLabelingPosition != PlateLabelingPosition.Absolute ) && ( originPosition.Allocation == null ) ) )
			{
				return;
			}

			// Both helpers read position (0,0), which the check above guarantees exists. Unless
			// placement is Absolute, they also read its allocation's diameter.
			Coordinates labelHorizontalCoords = this.GetHorizontalCoordinates();
			Coordinates labelVerticalCoords = this.GetVerticalCoordinates();

			Visuals.LabelVisual tmpLabelVisual = null;
			if( this._labelVisual == null )
			{
				tmpLabelVisual = new Visuals.LabelVisual();
			}
			else
			{
				tmpLabelVisual = this._labelVisual;
			}

			DrawingContext labelDrawingContext = tmpLabelVisual.RenderOpen();

			// draw column labels
			for( int columNo = 0; columNo < this._plateToRender.Columns; columNo++ )
			{
				// the first row may have no position in some columns, so missing positions are skipped
				Position position = this._plateToRender.GetPositionAt( 0, columNo );

				if( position == null )
				{
					continue;
				}

				// Column labels share one Y, taken from the horizontal label coordinates. Each
				// takes its X from that column's row-0 position.
				string labelText = this._plateToRender.PlateLabelingInfo.GetLabelForColumn( columNo );
				double labelX = plateX + position.Coordinates.X;
				double labelY = plateY + labelHorizontalCoords.Y;
				this.DrawText( labelText, labelX, labelY, this._plateToRender.PlateLabelingInfo.LabelSize, labelDrawingContext );
			}

			// draw row labels
			for( int rowNo = 0; rowNo < this._plateToRender.Rows; rowNo++ )
			{
				// Row labels share one X from the vertical label coordinates and take each Y from
				// the row's column-0 position; a row without a column-0 position gets no label.
				Position position = this._plateToRender.GetPositionAt( rowNo, 0 );

				if( position == null )
				{
					continue;
				}

				string labelText = this._plateToRender.PlateLabelingInfo.GetLabelForRow( rowNo );
				double labelX = plateX + labelVerticalCoords.X;
				double labelY = plateY + position.Coordinates.Y;
				this.DrawText( labelText, labelX, labelY, this._plateToRender.PlateLabelingInfo.LabelSize, labelDrawingContext );
			}

			labelDrawingContext.Close();

			VisualRenderTarget visualRenderTarget = this.Renderer.RenderTarget as VisualRenderTarget;
			if( this._labelVisual == null )
			{
				visualRenderTarget.ReplaceVisual( this._labelVisual, tmpLabelVisual );
				this._labelVisual = tmpLabelVisual;
			}
		}
		private void DrawText( string textString, double x, double y, double size, DrawingContext dc )
		{
			// A null label is drawn as empty text instead of being passed to FormattedText.
			if( textString == null )
			{
				textString = string.Empty;
			}

			// The font size is the given size divided by the renderer's scaling factor.
			FormattedText ft = new FormattedText( textString,
				CultureInfo.GetCultureInfo( "en-us" ), FlowDirection.LeftToRight, new Typeface( "ArialNarrow" ),
				( size ) / this.Renderer.ScalingFactor, Brushes.SlateGray );

			int height = ( int )ft.Height;
			int width = ( int )ft.Width;

			// Centers the text on (x, y) using its measured size truncated to whole units, then
			// halved as integers. A text 11.7 wide and 5.4 high becomes 11 and 5, so it starts 5
			// left of the point and 2 above it.
			Point point = new Point( ( x - ( width / 2 ) ), ( y - ( height / 2 ) ) );

			// draw the text
			dc.DrawText( ft, point );
		}

		private void DrawPlate()
		{
			Visuals.RobotVisual tmpVisual = null;
			// As with the labels, the plate visual is made once and redrawn in place on later
			// renders.
			if( this._visual == null )
			{
				tmpVisual = new Visuals.RobotVisual();
			}
			else
			{
				tmpVisual = this._visual;
			}

			Arrestor arr = this._plateToRender.ParentArrestor;
			double plateX = ( arr.Coordinates.X / this.Renderer.ScalingFactor );
			double plateY = ( arr.Coordinates.Y / this.Renderer.ScalingFactor );

			DrawingContext dc = tmpVisual.RenderOpen();

			ReadOnlyCollection<Coordinates> plateBoundaries = this._plateToRender.Boundaries;
			// Boundary entries 0 and 2 serve as opposite corners of the plate rectangle; like the
			// arrestor origin, they are divided by the scaling factor.
			double x1 = plateBoundaries[0].X / this.Renderer.ScalingFactor;
			double y1 = plateBoundaries[0].Y / this.Renderer.ScalingFactor;
			double x2 = plateBoundaries[2].X / this.Renderer.ScalingFactor;
			double y2 = plateBoundaries[2].Y / this.Renderer.ScalingFactor;

			double width = ( ( x2 - x1 ) );
			double widthFromLeftToPane = ( ( ( x2 - x1 ) ) / 2 );

			Brush brush;
			Pen pen;
			// Selection decides the brush and the pen width. For a tip plate with positions, the
			// brush depends on the first position's allocation cast to Tip.
			if( this.IsSelected )
			{
				if( this._plateToRender is TipPlate && this._plateToRender.Positions.Count > 0 )
				{
					brush = PlateColorManagementRenderer.GetSelectedPlateBrush( this._plateToRender.Positions[0].Allocation as Tip );
				}
				else
				{
					brush = PlateColorManagementRenderer.GetSelectedPlateBrush();
				}

				pen = PlateColorManagementRenderer.GetPlatePen( this.Renderer.SelectedLineWidth / this.Renderer.SelectedLineScaleFactor );
			}

			else
			{
				if( this._plateToRender is TipPlate && this._plateToRender.Positions.Count > 0 )
				{
					brush = PlateColorManagementRenderer.GetPlateBrush( this._plateToRender.Positions[0].Allocation as Tip );
				}
				else
				{
					brush = PlateColorManagementRenderer.GetPlateBrush();
				}

				pen = PlateColorManagementRenderer.GetPlatePen( this.Renderer.LineWidth / this.Renderer.LineScaleFactor );
			}

			// draw the rectangle
			dc.DrawRoundedRectangle( brush, pen, new Rect( plateX + x1, plateY + y1, x2 - x1, y2 - y1 ), this._rectangleRadius, this._rectangleRadius );

			// The rounded rectangle just drawn fills the body. The path below redraws the same
			// outline with the name tab added, using the same brush and pen.
			double plateLeft = plateX + x1;
			double plateUp = plateY + y1;

			// The tab spans 80% of the plate width, centered. For a width of 100 starting at 0,
			// paneStart is 10 and paneCenter, despite its name, is the tab's right end at 90.
			double widthFromLeftToPaneCenter = ( width * 80 ) / 100;
			double paneCenter = plateX + x1 + widthFromLeftToPane + widthFromLeftToPaneCenter / 2;
			double paneStart = plateX + x1 + widthFromLeftToPane - widthFromLeftToPaneCenter / 2;

			PathGeometry pathRectangle = new PathGeometry();
			PathFigure pathPathFigure = new PathFigure();

			// start segment
			pathPathFigure.StartPoint = new Point( plateLeft, plateUp + this._rectangleRadius );
			// The outline starts on the left edge just below the top-left arc and runs clockwise;
			// closing the figure draws the left edge itself.
			pathPathFigure.IsClosed = true;

			// arc top left
			pathPathFigure.Segments.Add( new ArcSegment( new Point( plateX + x1 + this._rectangleRadius, plateY + y1 ),
				new Size( this._rectangleRadius, this._rectangleRadius ), 0, false, SweepDirection.Clockwise, true ) ); //0

			// top horizontal segment
			plateLeft = plateX + x2 - this._rectangleRadius;
			plateUp = plateY + y1;
			pathPathFigure.Segments.Add( new LineSegment( new Point( plateLeft, plateUp ), true ) ); //1

			// top right arc
			plateLeft = plateX + x2;
			plateUp = plateY + y1 + this._rectangleRadius;
			pathPathFigure.Segments.Add( new ArcSegment( new Point( plateLeft, plateUp ),
				new Size( this._rectangleRadius, this._rectangleRadius ), 0, false, SweepDirection.Clockwise, true ) ); //2

			// right vertical segment
			plateUp = plateY + y2 - this._rectangleRadius;
			pathPathFigure.Segments.Add( new LineSegment( new Point( plateLeft, plateUp ), true ) ); //3

			// bottom right arc
			plateLeft = plateX + x2 - this._rectangleRadius;
			plateUp = plateY + y2;
			pathPathFigure.Segments.Add( new ArcSegment( new Point( plateLeft, plateUp ),
				new Size( this._rectangleRadius, this._rectangleRadius ), 0, false, SweepDirection.Clockwise, true ) ); //4

			// bottom horizontal segment
			plateLeft = paneCenter + this._platePaneRadius;
			// The bottom edge stops one tab radius short of the tab's right end. Two opposite arcs
			// then drop the path 2 × 3500 below the plate's bottom edge.
			pathPathFigure.Segments.Add( new LineSegment( new Point( plateLeft, plateUp ), true ) ); //5

			plateLeft -= this._platePaneRadius;
			plateUp += this._platePaneRadius;
			pathPathFigure.Segments.Add( new ArcSegment( new Point( plateLeft, plateUp ),
				new Size( this._platePaneRadius, this._platePaneRadius ), 0, false, SweepDirection.Counterclockwise, true ) ); //6 

			plateLeft -= this._platePaneRadius;
			plateUp += this._platePaneRadius;
			pathPathFigure.Segments.Add( new ArcSegment( new Point( plateLeft, plateUp ),
				new Size( this._platePaneRadius, this._platePaneRadius ), 0, false, SweepDirection.Clockwise, true ) ); //7

			///------- horizontal segment in plate:
			plateLeft = paneStart + this._platePaneRadius;
			// The tab's lower edge runs left to one radius past paneStart, and two mirrored arcs
			// bring the path back up onto the plate's bottom edge.
			pathPathFigure.Segments.Add( new LineSegment( new Point( plateLeft, plateUp ), true ) ); //8

			plateLeft -= this._platePaneRadius;
			plateUp -= this._platePaneRadius;
			pathPathFigure.Segments.Add( new ArcSegment( new Point( plateLeft, plateUp ),
				new Size( this._platePaneRadius, this._platePaneRadius ), 0, false, SweepDirection.Clockwise, true ) ); //9

			plateLeft -= this._platePaneRadius;
			plateUp -= this._platePaneRadius;
			pathPathFigure.Segments.Add( new ArcSegment( new Point( plateLeft, plateUp ),
				new Size( this._platePaneRadius, this._platePaneRadius ), 0, false, SweepDirection.Counterclockwise, true ) ); //10-

			// The rest of the bottom edge and the bottom-left arc end on the left side, where
			// IsClosed joins the path back to its start point.
			plateLeft = plateX + x1 + this._rectangleRadius;
			pathPathFigure.Segments.Add( new LineSegment( new Point( plateLeft, plateUp ), true ) ); //11

			plateLeft -= this._rectangleRadius;
			plateUp -= this._rectangleRadius;
			pathPathFigure.Segments.Add( new ArcSegment( new Point( plateLeft, plateUp ),
				new Size( this._rectangleRadius, this._rectangleRadius ), 0, false, SweepDirection.Clockwise, true ) ); //12

			pathRectangle.Figures.Add( pathPathFigure );
			dc.DrawGeometry( brush, pen, pathRectangle );

			// The tab width is the 80% span minus four tab radii used by the arcs, and its height
			// is the two radii it hangs below the plate. For an 80% span of 80000 that gives 80000
			// − 14000 = 66000 wide and 7000 high.
			this._platePaneWidth = widthFromLeftToPaneCenter - 4 * this._platePaneRadius;
			this._platePaneHeight = 2 * this._platePaneRadius;
			this._platePaneX = paneStart;
			// The stored tab top sits 3000 above the plate's bottom edge.
			this._platePaneY = plateY + y2 - 3000;
			this.DrawPlatePaneText( dc );

			dc.Close();

			// The visual refers back to this renderer; DisposeRenderer clears that link.
			tmpVisual.ObjectRenderer = this;

			VisualRenderTarget visualRenderTarget = this.Renderer.RenderTarget as VisualRenderTarget;
			if( this._visual == null )
			{
				visualRenderTarget.ReplaceVisual( this._visual, tmpVisual );
				this._visual = tmpVisual;
			}
		}
		private void DrawPlatePaneText( DrawingContext dc )
		{
			// Shows the display name unless plate IDs are switched on. In that case it shows the
			// plate ID, or a localized fallback when the ID is null or empty.
			string textToPrint = ( ( ModelBase )this._plateToRender ).DisplayName;
			if( this.ShouldShowPlateId )
			{
				if( string.IsNullOrEmpty( this._plateToRender.PlateId ) )
				{
					textToPrint = this._moduleTexts.GetText( "NoPlateIdLbl", "No plate ID" );
				}
				else
				{
					textToPrint = this._plateToRender.PlateId;
				}
			}

			FormattedText ft = new FormattedText( textToPrint,
				CultureInfo.GetCultureInfo( "en-us" ), FlowDirection.LeftToRight, new Typeface( "Verdana" ),
				(this._plateTextSize) / this.Renderer.ScalingFactor, Brushes.Black );

			// One line, limited to the tab's width and height, so long text is trimmed instead of
			// growing past the tab.
			ft.MaxTextWidth = this._platePaneWidth;
			ft.MaxTextHeight = this._platePaneHeight;
			ft.MaxLineCount = 1;
			ft.LineHeight = 4000; //nm
			ft.TextAlignment = TextAlignment.Center; // centriranje teksta unutar platna

			// The text line is placed half a tab height down from the stored tab top, then raised
			// by 800.
			double y1 = this._platePaneY + this._platePaneHeight / 2 - 800;
			// The text box starts two radii right of paneStart, past the tab arcs. Its width of
			// 0.8w − 4r therefore ends two radii before the right end, and centered text lands in
			// the middle of the tab.
			double x2 = this._platePaneX + 2 * this._platePaneRadius;
			Point point = new Point( x2, y1 );
			dc.DrawText( ft, point );
		}

		/// <summary>
		/// Returns the point whose Y is the row of the column labels, with X taken from the origin
		/// position; outside plate labeling it returns (0,0).
		/// </summary>
		private Coordinates GetHorizontalCoordinates()
		{
			double x = 0;
			double y = 0;

			if( this._plateToRender.PlateLabelingStrategy == PlateLabelingStrategy.PlateLabeling )
			{
				Position position = this._plateToRender.GetPositionAt( 0, 0 );

				if( this._plateToRender.PlateLabelingInfo.PlateLabelingPosition == PlateLabelingPosition.Absolute )
				{
					return new Coordinates( position.Coordinates.X, position.Coordinates.Y + this._plateToRender.PlateLabelingInfo.LabelPositionOffsetY );
				}
				else
				{
					Coordinates lowestBoundary = this._plateToRender.LowestUpperBoundary;
					// Y lies midway between the lowest upper boundary and the near edge of the
					// origin position. With the boundary at 0, the position at Y 10000 and
					// diameter 6000, freeSpace is −13000 and Y is 3500, halfway between 0 and the
					// edge at 7000.
					double freeSpace = lowestBoundary.Y - position.Coordinates.Y - position.Allocation.Diameter / 2;
					y = position.Coordinates.Y + freeSpace / 2;
					x = position.Coordinates.X;
				}
			}

			return new Coordinates( x, y );
		}
		/// <summary>
		/// Mirrors GetHorizontalCoordinates for row labels: X is placed relative to
		/// LowestLeftBoundary, and Y is the origin position's.
		/// </summary>
		private Coordinates GetVerticalCoordinates()
		{
			double x = 0;
			double y = 0;

			if( this._plateToRender.PlateLabelingStrategy == PlateLabelingStrategy.PlateLabeling )
			{
				Position position = this._plateToRender.GetPositionAt( 0, 0 );
				if( this._plateToRender.PlateLabelingInfo.PlateLabelingPosition == PlateLabelingPosition.Absolute )
				{
					return new Coordinates( position.Coordinates.X + this._plateToRender.PlateLabelingInfo.LabelPositionOffsetX, position.Coordinates.Y );
				}
				else
				{
					Coordinates rightmostBoundary = this._plateToRender.LowestLeftBoundary;
					// Applies the same midpoint rule on X. A boundary at 0, position X 8000 and
					// diameter 4000 give X 3000, halfway between 0 and the edge at 6000.
					double freeSpace = rightmostBoundary.X - position.Coordinates.X - position.Allocation.Diameter / 2;
					x = position.Coordinates.X + freeSpace / 2;
					y = position.Coordinates.Y;
				}
			}

			return new Coordinates( x, y );
		}

		#region IObjectRenderer implementation
		public override ModelBase WrappedObject
        {
            get { return this._plateToRender; }
        }
		/// <summary>
		/// Tears down child renderers first: a fluid plate's segments, then positions. It then
		/// unregisters the plate from the renderer and removes its visuals from the render target.
		/// </summary>
		public override void DisposeRenderer()
		{
			if( this._plateToRender is FluidPlate )
			{
				IObjectRenderer segmentRenderer;
				foreach( Segment segment in ( this._plateToRender as FluidPlate ).Segments )
				{
					segmentRenderer = this.Renderer.GetObjectRenderer( segment );

					if( segmentRenderer != null )
					{
						segmentRenderer.DisposeRenderer();
					}
				}
			}

			IObjectRenderer renderer;
			foreach( Position pos in this._plateToRender.Positions )
			{
				renderer = this.Renderer.GetObjectRenderer( pos );

				if( renderer != null )
				{
					renderer.DisposeRenderer();
				}
			}

			this.Renderer.Remove( this._plateToRender );
			VisualRenderTarget visualRenderTarget = this.Renderer.RenderTarget as VisualRenderTarget;
			if( this._visual != null )
			{
				visualRenderTarget.RemoveVisual( this._visual );
				// Clearing the back link and the field lets a later Render build and add a fresh
				// plate visual.
				this._visual.ObjectRenderer = null;
				this._visual = null;
			}

			if( this._labelVisual != null )
			{
				visualRenderTarget.RemoveVisual( this._labelVisual );
			}

			base.DisposeRenderer();
		}
		/// <summary>
		/// Starts a drag. The plate's visuals get a private transform seeded from the renderer's
		/// current translation, so only they follow the mouse.
		/// </summary>
		public override void BeginTranslation( FrameworkElement ownerElement, Point targetPosition )
		{
			double oX = this.Renderer.TranslateTransformation.X;
			double oY = this.Renderer.TranslateTransformation.Y;

			this._ownerFrameworkElement = ownerElement;
			this._translateTransformation = new TranslateTransform( oX, oY );
			// Clearing first drops any visuals left from an earlier drag.
			this._allVisualsOnPlate.Clear();
			this._allVisualsOnPlate.Add( this._visual );
			if( this._labelVisual != null )
			{
				this._allVisualsOnPlate.Add( ( Visuals.RobotVisual )this._labelVisual );
			}

			VisualPositionRenderer vpr;
			// lock all allowed visual elements to it's position in case of transport
			foreach( Position neighborPos in this._plateToRender.Positions )
			{
				vpr = ( this.Renderer.GetObjectRenderer( neighborPos ) as VisualPositionRenderer );


				if( vpr.FunctionalAreaVisual != null )
				{
					this._allVisualsOnPlate.Add( vpr.FunctionalAreaVisual );
				}

				if( vpr.PositionVisual != null )
				{
					this._allVisualsOnPlate.Add( vpr.PositionVisual );
				}

				if( vpr.LabelVisual != null )
				{
					this._allVisualsOnPlate.Add( vpr.LabelVisual );
				}
			}

			VisualSegmentRenderer vsr;
			if( this._plateToRender is FluidPlate )
			{
				foreach( Segment neighborSegment in ( this._plateToRender as FluidPlate ).Segments )
				{
					vsr = ( this.Renderer.GetObjectRenderer( neighborSegment ) as VisualSegmentRenderer );
					if( vsr.Visual != null )
					{
						this._allVisualsOnPlate.Add( vsr.Visual );
					}
				}
			}

			VisualRenderTarget visualRenderTarget = this.Renderer.RenderTarget as VisualRenderTarget;
				// The carried visuals are lifted above the rest of the scene, then transports are
				// lifted above them.
				visualRenderTarget.MoveVisualsToTop( this._allVisualsOnPlate );
				visualRenderTarget.MoveTransportsToTop();

				// All carried visuals share the one transform, so a single change moves them
				// together; 0.65 opacity marks them as being dragged.
				foreach( Visuals.RobotVisual v in this._allVisualsOnPlate )
				{
					v.Transform = _translateTransformation;
					v.Opacity = 0.65;
				}

			// The starting mouse position is the reference for the first move delta.
			this._oldMousePosition = Mouse.GetPosition( ownerElement );
			ownerElement.MouseMove += this.MouseMoveEventListener;
		}
		/// <summary>
		/// Ends a drag. It stops following the mouse and animates the transform from its current
		/// offset to targetPosition over 400 ms with ease-in-out. Completion comes from the X
		/// animation alone, since both animations last the same time.
		/// </summary>
		public void EndTranslation( FrameworkElement ownerElement, Point targetPosition, Arrestor newArrestor )
		{
			ownerElement.MouseMove -= this.MouseMoveEventListener;
			this._newArrestor = newArrestor;

			// If no drag was begun, the arrestor is stored but no animation runs and no completed
			// event is sent.
			if( this._translateTransformation == null )
			{
				return;
			}

			this._animX = new DoubleAnimation( this._translateTransformation.X, targetPosition.X, new System.Windows.Duration( new TimeSpan( 0, 0, 0, 0, 400 ) ) )
			{
				EasingFunction = new CircleEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut }
			};
			this._animY = new DoubleAnimation( this._translateTransformation.Y, targetPosition.Y, new System.Windows.Duration( new TimeSpan( 0, 0, 0, 0, 400 ) ) )
			{
				EasingFunction = new CircleEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut }
			};

			// The tick handlers for both axes report movement while the animation runs.
			this._animX.CurrentTimeInvalidated += this.AnimXTimeInvalidated;
			this._animY.CurrentTimeInvalidated += this.AnimYTimeInvalidated;
			this._animX.Completed += this.AnimXCompleted;

			this._translateTransformation.BeginAnimation( TranslateTransform.XProperty, this._animX );
			this._translateTransformation.BeginAnimation( TranslateTransform.YProperty, this._animY );
		}

		/// <summary>
		/// Copies the animated X into the delta and reports the plate as moving; any error goes to
		/// the application's error dialog.
		/// </summary>
		private void AnimXTimeInvalidated( object sender, EventArgs evArgs )
		{
			try
			{
				if( this._translateTransformation != null )
				{
					this._deltaTranslationPoint.X = this._translateTransformation.X;
				SendTranslationMovingEvent( this._plateToRender );
			}
		}
			catch( Exception ex )
			{
				ApplicationContext ctx = ApplicationContext.Context();
				ctx.CompositionContainer.GetExportedValue<AppController.Interfaces.IApplicationController>().ShowErrorMessageDialog( ex.Message, ex );
			}
		}
		private void AnimYTimeInvalidated( object sender, EventArgs evArgs )
		{
			try
			{
				if( this._translateTransformation != null )
				{
					this._deltaTranslationPoint.Y = this._translateTransformation.Y;
				SendTranslationMovingEvent( this._plateToRender );
			}
		}
			catch( Exception ex )
			{
				ApplicationContext ctx = ApplicationContext.Context();
				ctx.CompositionContainer.GetExportedValue<AppController.Interfaces.IApplicationController>().ShowErrorMessageDialog( ex.Message, ex );
			}
		}
		/// <summary>
		/// Finishes the drag. The visuals return to the renderer's shared transform at full
		/// opacity, drag state is reset, the animation handlers are detached, and the completed
		/// event carries the new arrestor.
		/// </summary>
		private void AnimXCompleted( object sender, EventArgs evArgs )
		{
			try
			{
			foreach( Visuals.RobotVisual v in this._allVisualsOnPlate )
			{
				v.Transform = this.Renderer.TranslateTransformation;
				v.Opacity = 1.0;
			}

			this._translateTransformation = null;
			this._allVisualsOnPlate.Clear();
			this._deltaTranslationPoint.X = 0;
			this._deltaTranslationPoint.Y = 0;
			this._animX.Completed -= this.AnimXCompleted;
			this._animX.CurrentTimeInvalidated -= this.AnimXTimeInvalidated;
			this._animY.CurrentTimeInvalidated -= this.AnimYTimeInvalidated;

			this.SendTranslationCompletedEvent( this.WrappedObject as Plate, this._newArrestor, this );
		}
			catch( Exception ex )
			{
				ApplicationContext ctx = ApplicationContext.Context();
				ctx.CompositionContainer.GetExportedValue<AppController.Interfaces.IApplicationController>().ShowErrorMessageDialog( ex.Message, ex );
			}
		}

		public override Point DeltaTranslation
		{
			get { return this._deltaTranslationPoint; }
		}

		/// <summary>
		/// Follows the mouse during a drag; once the private transform is null, moves are ignored.
		/// </summary>
		private void MouseMoveEventListener( object sender, System.Windows.Input.MouseEventArgs e )
		{
			try
			{
			if( this._translateTransformation == null ) return;

			System.Windows.Point curMousePos = e.GetPosition( this._ownerFrameworkElement );
				// Only a held left button moves the plate. Moving from (100, 50) to (108, 47)
				// shifts both the delta and the transform by (8, −3). The moving event and the
				// reference point update on every move either way.
				if( Mouse.LeftButton == MouseButtonState.Pressed )
				{
					double deltaMouseX = curMousePos.X - this._oldMousePosition.X;
					double deltaMouseY = curMousePos.Y - this._oldMousePosition.Y;
					
					this._deltaTranslationPoint.X += deltaMouseX;
					this._deltaTranslationPoint.Y += deltaMouseY;

					this._translateTransformation.X += deltaMouseX;
					this._translateTransformation.Y += deltaMouseY;
				}
				
				this.SendTranslationMovingEvent( this._plateToRender );
				this._oldMousePosition = curMousePos;
		}
			catch( Exception ex )
			{
				ApplicationContext ctx = ApplicationContext.Context();
				ctx.CompositionContainer.GetExportedValue<AppController.Interfaces.IApplicationController>().ShowErrorMessageDialog( ex.Message, ex );
			}
		}
        /// <summary>
        /// Besides this renderer, every position renderer is invalidated, as is each fluid segment
        /// renderer that exists, so the whole plate redraws.
        /// </summary>
        public override void Invalidate()
        {
            base.Invalidate();

			IObjectRenderer positionRenderer;
			foreach( Position position in this._plateToRender.Positions )
			{
				positionRenderer = this.Renderer.GetObjectRenderer( position );
				positionRenderer.Invalidate();
			}

			IObjectRenderer segmentRenderer;
			if( this._plateToRender is FluidPlate )
            {
				foreach( Segment segment in ( this._plateToRender as FluidPlate ).Segments )
				{
					if( this.Renderer.RendererExists( segment ) )
					{
						segmentRenderer = this.Renderer.GetObjectRenderer( segment );
						segmentRenderer.Invalidate();
					}
				}
			}
        }
		#endregion
	}
}
