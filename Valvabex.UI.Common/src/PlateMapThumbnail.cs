/*
 * A WPF control that draws a plate as a grid of bordered cells and paints the cells listed in
 * SelectedWells with CheckedWellBrush. Changing PlateFormat (other than Custom) or Dimensions
 * replaces SelectedWells with every well of that shape, and a new SelectedWells collection is
 * subscribed to so that its changes also trigger Update. Update first sets RowsCount and
 * ColumnsCount from PlateFormat, falling back to Dimensions, and then, once the control is loaded,
 * rebuilds the template's grid from scratch. Drawing needs OnApplyTemplate to have found the
 * "ThumbnailGrid" part and a non-null SelectedWells; without either, Update only refreshes the
 * counts.
 */
using Valvabex.UI.Common;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Valvabex.UI.Controls
{
	public class PlateMapThumbnail : Control
	{
		/// <summary>
		/// Template part found by OnApplyTemplate. It stays null until the template is applied, or
		/// if the template has no Grid named "ThumbnailGrid", and FillPlateMapThumbnail draws
		/// nothing while it is null.
		/// </summary>
		private Grid _thumbnailGrid;

		public static readonly DependencyProperty PlateFormatProperty;

		public static readonly DependencyProperty SelectedWellsProperty;

		public static readonly DependencyProperty RowsCountProperty;

		public static readonly DependencyProperty ColumnsCountProperty;

		public static readonly DependencyProperty DimensionsProperty;

		public static readonly DependencyProperty WellWidthProperty;

		public static readonly DependencyProperty WellHeightProperty;

		public static readonly DependencyProperty WellBrushProperty;

		public static readonly DependencyProperty CheckedWellBrushProperty;

		public static readonly DependencyProperty WellBorderBrushProperty;

		public static readonly DependencyProperty WellBorderThicknessProperty;

		public static readonly DependencyProperty ConstantThumbnailSizeProperty;

		public static readonly DependencyProperty ThumbnailCommandProperty;

		public PlateFormat PlateFormat
		{
			get
			{
				return (PlateFormat)base.GetValue(PlateMapThumbnail.PlateFormatProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.PlateFormatProperty, value);
			}
		}

		public WellCoordinateCollection SelectedWells
		{
			get
			{
				return (WellCoordinateCollection)base.GetValue(PlateMapThumbnail.SelectedWellsProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.SelectedWellsProperty, value);
			}
		}

		public int RowsCount
		{
			get
			{
				return (int)base.GetValue(PlateMapThumbnail.RowsCountProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.RowsCountProperty, value);
			}
		}

		public int ColumnsCount
		{
			get
			{
				return (int)base.GetValue(PlateMapThumbnail.ColumnsCountProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.ColumnsCountProperty, value);
			}
		}

		public RectangularDimensions Dimensions
		{
			get
			{
				return (RectangularDimensions)base.GetValue(PlateMapThumbnail.DimensionsProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.DimensionsProperty, value);
			}
		}

		public int WellWidth
		{
			get
			{
				return (int)base.GetValue(PlateMapThumbnail.WellWidthProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.WellWidthProperty, value);
			}
		}

		public int WellHeight
		{
			get
			{
				return (int)base.GetValue(PlateMapThumbnail.WellHeightProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.WellHeightProperty, value);
			}
		}

		public Brush WellBrush
		{
			get
			{
				return (Brush)base.GetValue(PlateMapThumbnail.WellBrushProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.WellBrushProperty, value);
			}
		}

		public Brush CheckedWellBrush
		{
			get
			{
				return (Brush)base.GetValue(PlateMapThumbnail.CheckedWellBrushProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.CheckedWellBrushProperty, value);
			}
		}

		public Brush WellBorderBrush
		{
			get
			{
				return (Brush)base.GetValue(PlateMapThumbnail.WellBorderBrushProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.WellBorderBrushProperty, value);
			}
		}

		public int WellBorderThickness
		{
			get
			{
				return (int)base.GetValue(PlateMapThumbnail.WellBorderThicknessProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.WellBorderThicknessProperty, value);
			}
		}

		public bool ConstantThumbnailSize
		{
			get
			{
				return (bool)base.GetValue(PlateMapThumbnail.ConstantThumbnailSizeProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.ConstantThumbnailSizeProperty, value);
			}
		}

		public ICommand ThumbnailCommand
		{
			get
			{
				return (ICommand)base.GetValue(PlateMapThumbnail.ThumbnailCommandProperty);
			}
			set
			{
				base.SetValue(PlateMapThumbnail.ThumbnailCommandProperty, value);
			}
		}

		/// <summary>
		/// For a listed format, SelectedWells is replaced by a new collection holding every well,
		/// so any earlier selection is lost. For example, R96 yields 96 coordinates. That
		/// assignment runs OnSelectedWellsChanged, which calls Update. Custom keeps the current
		/// selection and only redraws, using Dimensions for the shape.
		/// </summary>
		private static void OnPlateFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PlateMapThumbnail plateMapThumbnail = d as PlateMapThumbnail;
			PlateFormat plateFormat = (PlateFormat)e.NewValue;
			if (plateFormat != PlateFormat.Custom)
			{
				plateMapThumbnail.SelectedWells = plateMapThumbnail.GetAllWellCoordinatesByPlateFormat(plateFormat);
			}
			else
			{
				plateMapThumbnail.Update();
			}
		}

		/// <summary>
		/// The handler moves from the old collection to the new one so that edits to a replaced
		/// collection no longer redraw this control. Setting null only unsubscribes and does not
		/// call Update, so the cells already drawn stay as they were.
		/// </summary>
		private static void OnSelectedWellsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PlateMapThumbnail plateMapThumbnail = d as PlateMapThumbnail;
			if (plateMapThumbnail == null)
			{
				return;
			}
			WellCoordinateCollection newWells = e.NewValue as WellCoordinateCollection;
			WellCoordinateCollection oldWells = e.OldValue as WellCoordinateCollection;
			if (oldWells != null)
			{
				((ObservableCollection<IPosition>)oldWells).CollectionChanged -= new NotifyCollectionChangedEventHandler(plateMapThumbnail.SelectedWells_CollectionChanged);
			}
			if (newWells != null)
			{
				((ObservableCollection<IPosition>)newWells).CollectionChanged += new NotifyCollectionChangedEventHandler(plateMapThumbnail.SelectedWells_CollectionChanged);
				plateMapThumbnail.Update();
			}
		}

		/// <summary>
		/// The empty callbacks below mean that changing these properties does not redraw anything
		/// by itself; the new value is used at the next Update.
		/// </summary>
		private static void OnRowsCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		private static void OnColumnsCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Selects every cell of the new Dimensions whatever PlateFormat is, and the resulting
		/// SelectedWells change redraws. For example, 3×5 gives 15 coordinates. The grid's shape
		/// still comes from PlateFormatToDimensions, which uses Dimensions only for Custom or
		/// unlisted formats.
		/// </summary>
		private static void OnDimensionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as PlateMapThumbnail).SelectedWells = (d as PlateMapThumbnail).GetAllWellCoordinatesByDimensions((d as PlateMapThumbnail).Dimensions);
		}

		private static void OnWellWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		private static void OnWellHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		private static void OnWellBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		private static void OnWellBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// The only visual property whose change redraws at once.
		/// </summary>
		private static void OnCheckedWellBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as PlateMapThumbnail).Update();
		}

		private static void OnWellBorderThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		private static void OnConstantThumbnailSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		private static void OnThumbnailCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Defaults are PlateFormat Custom, Dimensions 0×0, well size 1, border 1 and null brushes.
		/// WPF does not run a change callback for a default value, so SelectedWells stays null and
		/// nothing is drawn until something sets it, PlateFormat or Dimensions.
		/// </summary>
		static PlateMapThumbnail()
		{
			PlateMapThumbnail.PlateFormatProperty = DependencyProperty.Register("PlateFormat", typeof(PlateFormat), typeof(PlateMapThumbnail), new PropertyMetadata(PlateFormat.Custom, new PropertyChangedCallback(OnPlateFormatChanged)));
			PlateMapThumbnail.SelectedWellsProperty = DependencyProperty.Register("SelectedWells", typeof(WellCoordinateCollection), typeof(PlateMapThumbnail), new PropertyMetadata(null, new PropertyChangedCallback(OnSelectedWellsChanged)));
			PlateMapThumbnail.RowsCountProperty = DependencyProperty.Register("RowsCount", typeof(int), typeof(PlateMapThumbnail), new PropertyMetadata(0, new PropertyChangedCallback(OnRowsCountChanged)));
			PlateMapThumbnail.ColumnsCountProperty = DependencyProperty.Register("ColumnsCount", typeof(int), typeof(PlateMapThumbnail), new PropertyMetadata(0, new PropertyChangedCallback(OnColumnsCountChanged)));
			PlateMapThumbnail.DimensionsProperty = DependencyProperty.Register("Dimensions", typeof(RectangularDimensions), typeof(PlateMapThumbnail), new PropertyMetadata(new RectangularDimensions(0, 0), new PropertyChangedCallback(OnDimensionsChanged)));
			PlateMapThumbnail.WellWidthProperty = DependencyProperty.Register("WellWidth", typeof(int), typeof(PlateMapThumbnail), new PropertyMetadata(1, new PropertyChangedCallback(OnWellWidthChanged)));
			PlateMapThumbnail.WellHeightProperty = DependencyProperty.Register("WellHeight", typeof(int), typeof(PlateMapThumbnail), new PropertyMetadata(1, new PropertyChangedCallback(OnWellHeightChanged)));
			PlateMapThumbnail.WellBrushProperty = DependencyProperty.Register("WellBrush", typeof(Brush), typeof(PlateMapThumbnail), new PropertyMetadata((Brush)null, new PropertyChangedCallback(OnWellBrushChanged)));
			PlateMapThumbnail.CheckedWellBrushProperty = DependencyProperty.Register("CheckedWellBrush", typeof(Brush), typeof(PlateMapThumbnail), new PropertyMetadata((Brush)null, new PropertyChangedCallback(OnCheckedWellBrushChanged)));
			PlateMapThumbnail.WellBorderBrushProperty = DependencyProperty.Register("WellBorderBrush", typeof(Brush), typeof(PlateMapThumbnail), new PropertyMetadata((Brush)null, new PropertyChangedCallback(OnWellBorderBrushChanged)));
			PlateMapThumbnail.WellBorderThicknessProperty = DependencyProperty.Register("WellBorderThickness", typeof(int), typeof(PlateMapThumbnail), new PropertyMetadata(1, new PropertyChangedCallback(OnWellBorderThicknessChanged)));
			PlateMapThumbnail.ConstantThumbnailSizeProperty = DependencyProperty.Register("ConstantThumbnailSize", typeof(bool), typeof(PlateMapThumbnail), new PropertyMetadata(false, new PropertyChangedCallback(OnConstantThumbnailSizeChanged)));
			PlateMapThumbnail.ThumbnailCommandProperty = DependencyProperty.Register("ThumbnailCommand", typeof(ICommand), typeof(PlateMapThumbnail), new PropertyMetadata(null, new PropertyChangedCallback(OnThumbnailCommandChanged)));
			// Makes WPF look up the default style keyed by this type, which must supply the
			// template with the ThumbnailGrid part.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PlateMapThumbnail), new FrameworkPropertyMetadata(typeof(PlateMapThumbnail)));
		}

		public PlateMapThumbnail()
		{
			// Removing before adding keeps exactly one subscription when Loaded fires more than
			// once, because removing a handler that is not attached does nothing. Update is called
			// here because earlier Updates skip drawing while IsLoaded is false.
			base.Loaded += new RoutedEventHandler(delegate(object s, RoutedEventArgs e)
			{
				if (SelectedWells != null)
				{
					((ObservableCollection<IPosition>)SelectedWells).CollectionChanged -= new NotifyCollectionChangedEventHandler(SelectedWells_CollectionChanged);
					((ObservableCollection<IPosition>)SelectedWells).CollectionChanged += new NotifyCollectionChangedEventHandler(SelectedWells_CollectionChanged);
				}
				Update();
			});
			base.Unloaded += new RoutedEventHandler(delegate(object s, RoutedEventArgs e)
			{
				// The subscription is released on unload because the collection may outlive the
				// control. Loaded subscribes again, so changes to the same collection are
				// tracked after a reload.
				if (SelectedWells != null)
				{
					((ObservableCollection<IPosition>)SelectedWells).CollectionChanged -= new NotifyCollectionChangedEventHandler(SelectedWells_CollectionChanged);
				}
			});
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_thumbnailGrid = (base.GetTemplateChild("ThumbnailGrid") as Grid);
		}

		/// <summary>
		/// Counts are refreshed on every call, but the grid is rebuilt only after load. Before
		/// that, the Loaded handler does the first drawing.
		/// </summary>
		public void Update()
		{
			InitThumbnailDimensions();
			WellCoordinateCollection selectedWells = SelectedWells;
			if (base.IsLoaded)
			{
				FillPlateMapThumbnail(selectedWells);
			}
		}

		/// <summary>
		/// Setting RowsCount and ColumnsCount runs only their empty callbacks, so this causes no
		/// recursive Update.
		/// </summary>
		private void InitThumbnailDimensions()
		{
			RectangularDimensions rectangularDimensions = PlateFormatToDimensions(PlateFormat);
			RowsCount = rectangularDimensions.RowsCount;
			ColumnsCount = rectangularDimensions.ColumnsCount;
		}

		/// <summary>
		/// Rebuilds every cell on each call and does not reuse the previous Borders. Cells are
		/// added row by row, so the child at index row*ColumnsCount+column is that well's Border;
		/// the selection loop below relies on this order.
		/// </summary>
		private void FillPlateMapThumbnail(WellCoordinateCollection selectedWells)
		{
			if (_thumbnailGrid == null || selectedWells == null)
			{
				return;
			}
			_thumbnailGrid.Children.Clear();
			InitGridRowsColumns();
			for (int i = 0; i < RowsCount; i++)
			{
				for (int j = 0; j < ColumnsCount; j++)
				{
					// Each cell draws only its right and bottom edges, and the first row and
					// column also draw the outer top and left edges. This way neighbouring cells
					// share one line instead of doubling it.
					Thickness thickness = DetermineBorderThickness(i, j);
					Border border = new Border
					{
						Background = WellBrush,
						BorderBrush = WellBorderBrush,
						BorderThickness = thickness
					};
					Grid.SetRow(border, i);
					Grid.SetColumn(border, j);
					_thumbnailGrid.Children.Add(border);
				}
			}
			// Constant mode sizes the grid as if it were 24×16 wells, whatever the format. With
			// well size 1 and border 1, that gives a width of 24+2−1=25 and a height of 16+2−1=17.
			// Otherwise the control is the grid plus 6 in each direction; a 96-well plate with
			// well size 1 gives a 12×8 grid inside an 18×14 control.
			if (ConstantThumbnailSize)
			{
				_thumbnailGrid.Width = (double)(24 * WellWidth + 2 * WellBorderThickness - 1);
				_thumbnailGrid.Height = (double)(16 * WellHeight + 2 * WellBorderThickness - 1);
			}
			else
			{
				base.Width = (double)(ColumnsCount * WellWidth + 6);
				base.Height = (double)(RowsCount * WellHeight + 6);
				_thumbnailGrid.Width = (double)(ColumnsCount * WellWidth);
				_thumbnailGrid.Height = (double)(RowsCount * WellHeight);
			}
			// Converts each coordinate to its child index in the row-major order. For example, in
			// a 12-column grid, well (2,5) is child 29. The loop stops at the first coordinate
			// whose index lies past the last cell, so coordinates after it are not painted.
			foreach (WellCoordinate selectedWell in selectedWells)
			{
				int childIndex = selectedWell.RowIndex * ColumnsCount + selectedWell.ColumnIndex;
				if (childIndex >= _thumbnailGrid.Children.Count)
				{
					break;
				}
				(_thumbnailGrid.Children[childIndex] as Border).Background = CheckedWellBrush;
			}
		}

		/// <summary>
		/// For example, with a thickness of 1, cell (0,0) gets 1 on all sides, while cell (1,1)
		/// gets 0,0,1,1 (left, top, right, bottom).
		/// </summary>
		private Thickness DetermineBorderThickness(int row, int column)
		{
			Thickness result = new Thickness(0.0, 0.0, WellBorderThickness, WellBorderThickness);
			if (row == 0)
			{
				result.Top = WellBorderThickness;
			}
			if (column == 0)
			{
				result.Left = WellBorderThickness;
			}
			return result;
		}

		/// <summary>
		/// In constant mode, the 24×16 budget is shared among the actual columns and rows. For R12
		/// with well size 1, each column is 24/4=6 wide and each row is round(16/3)=5 high; column
		/// widths are not rounded. The first row and the first column are widened by
		/// WellBorderThickness to hold the outer top and left border. With zero rows or columns, no
		/// definitions are added.
		/// </summary>
		private void InitGridRowsColumns()
		{
			double columnWidth;
			double rowHeight;
			if (ConstantThumbnailSize)
			{
				columnWidth = 24.0 / ColumnsCount * WellWidth;
				rowHeight = Math.Round(16.0 / RowsCount * WellHeight);
			}
			else
			{
				columnWidth = WellWidth;
				rowHeight = WellHeight;
			}
			_thumbnailGrid.RowDefinitions.Clear();
			for (int i = 0; i < RowsCount; i++)
			{
				_thumbnailGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
				{
					Height = new GridLength((i == 0) ? (rowHeight + WellBorderThickness) : rowHeight)
				});
			}
			_thumbnailGrid.ColumnDefinitions.Clear();
			for (int j = 0; j < ColumnsCount; j++)
			{
				_thumbnailGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
				{
					Width = new GridLength((j == 0) ? (columnWidth + WellBorderThickness) : columnWidth)
				});
			}
		}

		/// <summary>
		/// Any change to the collection, whether add, remove, replace or reset, leads to a full
		/// redraw through Update.
		/// </summary>
		private void SelectedWells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Update();
		}

		/// <summary>
		/// Coordinates are produced row by row, matching the child order in FillPlateMapThumbnail.
		/// A 0×0 shape gives an empty collection.
		/// </summary>
		private WellCoordinateCollection GetAllWellCoordinatesByDimensions(RectangularDimensions dimensions)
		{
			WellCoordinateCollection wellCoordinateCollection = new WellCoordinateCollection();
			for (int i = 0; i < dimensions.RowsCount; i++)
			{
				for (int j = 0; j < dimensions.ColumnsCount; j++)
				{
					wellCoordinateCollection.Add(new WellCoordinate(i, j));
				}
			}
			return wellCoordinateCollection;
		}

		/// <summary>
		/// Returns null for Custom, because Custom has no fixed shape of its own.
		/// </summary>
		private WellCoordinateCollection GetAllWellCoordinatesByPlateFormat(PlateFormat plateFormat)
		{
			WellCoordinateCollection wellCoordinateCollection = null;
			if (plateFormat != PlateFormat.Custom)
			{
				wellCoordinateCollection = new WellCoordinateCollection();
				RectangularDimensions rectangularDimensions = PlateFormatToDimensions(plateFormat);
				for (int i = 0; i < rectangularDimensions.RowsCount; i++)
				{
					for (int j = 0; j < rectangularDimensions.ColumnsCount; j++)
					{
						wellCoordinateCollection.Add(new WellCoordinate(i, j));
					}
				}
			}
			return wellCoordinateCollection;
		}

		/// <summary>
		/// Starts from Dimensions so that Custom, and any format missing from the switch, keeps the
		/// caller's shape. The listed formats replace it with fixed sizes whose product is the
		/// number in the name, for example R24 becomes 4×6=24.
		/// </summary>
		private RectangularDimensions PlateFormatToDimensions(PlateFormat plateFormat)
		{
			RectangularDimensions result = new RectangularDimensions(Dimensions.RowsCount, Dimensions.ColumnsCount);
			switch (plateFormat)
			{
			case PlateFormat.R6:
				result.RowsCount = 2;
				result.ColumnsCount = 3;
				break;
			case PlateFormat.R12:
				result.RowsCount = 3;
				result.ColumnsCount = 4;
				break;
			case PlateFormat.R24:
				result.RowsCount = 4;
				result.ColumnsCount = 6;
				break;
			case PlateFormat.R32:
				result.RowsCount = 4;
				result.ColumnsCount = 8;
				break;
			case PlateFormat.R96:
				result.RowsCount = 8;
				result.ColumnsCount = 12;
				break;
			case PlateFormat.R384:
				result.RowsCount = 16;
				result.ColumnsCount = 24;
				break;
			}
			return result;
		}
	}
}
