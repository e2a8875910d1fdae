/*
 * Defines the shared WPF resource keys that this UI library's brushes and styles are registered
 * and looked up under. Each key is a ComponentResourceKey that pairs the ResourceKeys type with a
 * string id. The key is created once in a private static field when the class is first touched,
 * and a getter-only static property hands it out. XAML and code reach a resource through these
 * properties, for example with x:Static. WPF matches a lookup to a dictionary entry only when both
 * the type and the id are equal, so the quoted id, not the property name, must agree with the
 * dictionary.
 */
using System.Windows;

namespace Valvabex.UI.Common
{
	/// <summary>
	/// Holds no instance state. Besides grouping the keys, the type is passed as
	/// TypeInTargetAssembly to every key, and WPF uses that type's assembly when it searches theme
	/// dictionaries for a keyed resource it did not find in the element tree or in application
	/// resources.
	/// </summary>
	public static class ResourceKeys
	{
		//
		// Brushes
		//
		private static ComponentResourceKey _BusyDialogBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "BusyDialogBackgroundBrush");
		/// <summary>
		/// The property has only a getter, so callers cannot replace the key. The field behind it
		/// is set once by its static initializer, and every read returns that same instance.
		/// </summary>
		public static ComponentResourceKey BusyDialogBackgroundBrush { get { return _BusyDialogBackgroundBrush; } }

		/// <summary>
		/// Key equality compares the id strings exactly, and case counts. A dictionary entry keyed
		/// with different casing, such as a leading lowercase letter, would not match this key.
		/// </summary>
		private static ComponentResourceKey _BusyDialogForegroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "BusyDialogForegroundBrush");
		public static ComponentResourceKey BusyDialogForegroundBrush { get { return _BusyDialogForegroundBrush; } }

		/// <summary>
		/// Renaming the property only affects code compiled against it. Changing the quoted id
		/// breaks every dictionary entry, and every ComponentResourceKey markup extension that
		/// spells the id out instead of going through this property.
		/// </summary>
		private static ComponentResourceKey _WarningIndicatorBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "WarningIndicatorBackgroundBrush");
		public static ComponentResourceKey WarningIndicatorBackgroundBrush { get { return _WarningIndicatorBackgroundBrush; } }

		private static ComponentResourceKey _WarningIndicatorForegroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "WarningIndicatorForegroundBrush");
		public static ComponentResourceKey WarningIndicatorForegroundBrush { get { return _WarningIndicatorForegroundBrush; } }
		/// <summary>
		/// There is only one dialog header foreground key. The header background keys further down
		/// come in four forms: Warning, Success, Error and Normal.
		/// </summary>
		private static ComponentResourceKey _DialogHeaderForegroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "DialogHeaderForegroundBrush");
		public static ComponentResourceKey DialogHeaderForegroundBrush { get { return _DialogHeaderForegroundBrush; } }

		private static ComponentResourceKey _DialogButtonBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "DialogButtonBackgroundBrush");
		public static ComponentResourceKey DialogButtonBackgroundBrush { get { return _DialogButtonBackgroundBrush; } }

		private static ComponentResourceKey _DialogButtonForegroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "DialogButtonForegroundBrush");
		public static ComponentResourceKey DialogButtonForegroundBrush { get { return _DialogButtonForegroundBrush; } }

		/// <summary>
		/// The key does not constrain what the resource holds; the dictionary entry decides whether
		/// this id maps to a brush or to something else.
		/// </summary>
		private static ComponentResourceKey _DialogContentBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "DialogContentBackgroundBrush");
		public static ComponentResourceKey DialogContentBackgroundBrush { get { return _DialogContentBackgroundBrush; } }

		private static ComponentResourceKey _DialogBorderBrush = new ComponentResourceKey(typeof(ResourceKeys), "DialogBorderBrush");
		public static ComponentResourceKey DialogBorderBrush { get { return _DialogBorderBrush; } }

		/// <summary>
		/// The four header background keys differ only in their id. A new dialog kind needs its own
		/// key here and a matching dictionary entry; otherwise a StaticResource lookup of the key
		/// throws when the markup loads, and a DynamicResource lookup leaves the property at its
		/// default.
		/// </summary>
		private static ComponentResourceKey _WarningDialogHeaderBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "WarningDialogHeaderBackgroundBrush");
		public static ComponentResourceKey WarningDialogHeaderBackgroundBrush { get { return _WarningDialogHeaderBackgroundBrush; } }

		private static ComponentResourceKey _SuccessDialogHeaderBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "SuccessDialogHeaderBackgroundBrush");
		public static ComponentResourceKey SuccessDialogHeaderBackgroundBrush { get { return _SuccessDialogHeaderBackgroundBrush; } }

		private static ComponentResourceKey _ErrorDialogHeaderBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "ErrorDialogHeaderBackgroundBrush");
		public static ComponentResourceKey ErrorDialogHeaderBackgroundBrush { get { return _ErrorDialogHeaderBackgroundBrush; } }

		private static ComponentResourceKey _NormalDialogHeaderBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "NormalDialogHeaderBackgroundBrush");
		public static ComponentResourceKey NormalDialogHeaderBackgroundBrush { get { return _NormalDialogHeaderBackgroundBrush; } }

		private static ComponentResourceKey _CustomSortDataGridResizeThumbStyle = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridResizeThumbStyle");
		/// <summary>
		/// This id names a style even though it sits among the brush keys. Grouping has no effect
		/// on lookup, since only the type and id pair matter.
		/// </summary>
		public static ComponentResourceKey CustomSortDataGridResizeThumbStyle { get { return _CustomSortDataGridResizeThumbStyle; } }

		/// <summary>
		/// Like every key here, this one is built when the class is first accessed. Any XAML that
		/// references it through x:Static triggers that initialization.
		/// </summary>
		private static ComponentResourceKey _ModalBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "ModalBackgroundBrush");
		public static ComponentResourceKey ModalBackgroundBrush { get { return _ModalBackgroundBrush; } }

		private static ComponentResourceKey _ScrollBarBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "ScrollBarBackgroundBrush");
		public static ComponentResourceKey ScrollBarBackgroundBrush { get { return _ScrollBarBackgroundBrush; } }

		private static ComponentResourceKey _ScrollBarBorderBrush = new ComponentResourceKey(typeof(ResourceKeys), "ScrollBarBorderBrush");
		public static ComponentResourceKey ScrollBarBorderBrush { get { return _ScrollBarBorderBrush; } }

		/// <summary>
		/// The scroll bar brush keys are independent of ScrollBarStyle and ScrollViewerStyle below;
		/// any link between them exists only in the dictionary entries that use them.
		/// </summary>
		private static ComponentResourceKey _ScrollBarThumbBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "ScrollBarThumbBackgroundBrush");
		public static ComponentResourceKey ScrollBarThumbBackgroundBrush { get { return _ScrollBarThumbBackgroundBrush; } }

		private static ComponentResourceKey _CustomSortDataGridBackgroundBrush = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridBackgroundBrush");
		/// <summary>
		/// All keys with the CustomSortDataGrid prefix share the same owner type as every other
		/// key. The prefix is their only namespace, so their ids must stay distinct from every
		/// other id in this class.
		/// </summary>
		public static ComponentResourceKey CustomSortDataGridBackgroundBrush { get { return _CustomSortDataGridBackgroundBrush; } }

		private static ComponentResourceKey _CustomSortDataGridRowBackgroundBrush = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridRowBackgroundBrush");
		public static ComponentResourceKey CustomSortDataGridRowBackgroundBrush { get { return _CustomSortDataGridRowBackgroundBrush; } }

		private static ComponentResourceKey _CustomSortDataGridHeaderTitleBrush = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridHeaderTitleBrush");
		public static ComponentResourceKey CustomSortDataGridHeaderTitleBrush { get { return _CustomSortDataGridHeaderTitleBrush; } }

		private static ComponentResourceKey _CustomSortDataGridHeaderBackgroundBrush = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridHeaderBackgroundBrush");
		public static ComponentResourceKey CustomSortDataGridHeaderBackgroundBrush { get { return _CustomSortDataGridHeaderBackgroundBrush; } }

		private static ComponentResourceKey _CustomSortDataGridContentStringsBrush = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridContentStringsBrush");
		public static ComponentResourceKey CustomSortDataGridContentStringsBrush { get { return _CustomSortDataGridContentStringsBrush; } }

		private static ComponentResourceKey _CustomSortDataGridDisabledCellContentBrush = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridDisabledCellContentBrush");
		public static ComponentResourceKey CustomSortDataGridDisabledCellContentBrush { get { return _CustomSortDataGridDisabledCellContentBrush; } }

		/// <summary>
		/// The two sort arrow keys differ only in their id suffix. Each must have its own
		/// dictionary entry, because WPF does no fallback from one key to a similar one.
		/// </summary>
		private static ComponentResourceKey _CustomSortDataGridSortArrowIsEnabledTrueBrush = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridSortArrowIsEnabledTrueBrush");
		public static ComponentResourceKey CustomSortDataGridSortArrowIsEnabledTrueBrush { get { return _CustomSortDataGridSortArrowIsEnabledTrueBrush; } }

		private static ComponentResourceKey _CustomSortDataGridSortArrowIsEnabledFalseBrush = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridSortArrowIsEnabledFalseBrush");
		public static ComponentResourceKey CustomSortDataGridSortArrowIsEnabledFalseBrush { get { return _CustomSortDataGridSortArrowIsEnabledFalseBrush; } }

		private static ComponentResourceKey _CustomSortDataGridImageButtonBackgroundBrush = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridImageButtonBackgroundBrush");
		public static ComponentResourceKey CustomSortDataGridImageButtonBackgroundBrush { get { return _CustomSortDataGridImageButtonBackgroundBrush; } }

		private static ComponentResourceKey _CustomSortDataGridImageButtonBorderBrush = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridImageButtonBorderBrush");
		public static ComponentResourceKey CustomSortDataGridImageButtonBorderBrush { get { return _CustomSortDataGridImageButtonBorderBrush; } }

		//
		// Styles
		//
		

		 private static ComponentResourceKey _CustomSortDataGridImageButtonStyle =
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridImageButtonStyle");
		/// <summary>
		/// Style keys follow the same pattern as the brush keys. The TargetType of the style in the
		/// dictionary is not checked here, so applying this key to an element of an incompatible
		/// type fails only when the style is applied.
		/// </summary>
		public static ComponentResourceKey CustomSortDataGridImageButtonStyle { get { return _CustomSortDataGridImageButtonStyle; } }

		/// <summary>
		/// Nothing in the key ties it to the Normal, Error, Warning or other dialog style keys. Any
		/// BasedOn relation among the dialog styles lives in the dictionary that defines them.
		/// </summary>
		private static ComponentResourceKey _BaseDialogStyle = new ComponentResourceKey(typeof(ResourceKeys), "BaseDialogStyle");
		public static ComponentResourceKey BaseDialogStyle { get { return _BaseDialogStyle; } }

		private static ComponentResourceKey _NormalDialogStyle = new ComponentResourceKey(typeof(ResourceKeys), "NormalDialogStyle");
		public static ComponentResourceKey NormalDialogStyle { get { return _NormalDialogStyle; } }

		private static ComponentResourceKey _ErrorDialogStyle = new ComponentResourceKey(typeof(ResourceKeys), "ErrorDialogStyle");
		public static ComponentResourceKey ErrorDialogStyle { get { return _ErrorDialogStyle; } }

		private static ComponentResourceKey _WarningDialogStyle = new ComponentResourceKey(typeof(ResourceKeys), "WarningDialogStyle");
		public static ComponentResourceKey WarningDialogStyle { get { return _WarningDialogStyle; } }

		private static ComponentResourceKey _HelpDialogStyle = new ComponentResourceKey(typeof(ResourceKeys), "HelpDialogStyle");
		public static ComponentResourceKey HelpDialogStyle { get { return _HelpDialogStyle; } }

		private static ComponentResourceKey _HelpAboutDialogStyle = new ComponentResourceKey(typeof(ResourceKeys), "HelpAboutDialogStyle");
		public static ComponentResourceKey HelpAboutDialogStyle { get { return _HelpAboutDialogStyle; } }

		private static ComponentResourceKey _BusyDialogStyle = new ComponentResourceKey(typeof(ResourceKeys), "BusyIndicatorDialogStyle");
		/// <summary>
		/// The property name and the id differ here: the property is BusyDialogStyle, but the id is
		/// "BusyIndicatorDialogStyle". Markup that spells the id out must use the id form.
		/// </summary>
		public static ComponentResourceKey BusyDialogStyle { get { return _BusyDialogStyle; } }

		private static ComponentResourceKey _CheckListDialogStyle = new ComponentResourceKey(typeof(ResourceKeys), "CheckListDialogStyle");
		public static ComponentResourceKey CheckListDialogStyle { get { return _CheckListDialogStyle; } }

		private static ComponentResourceKey _WarningIndicatorStyle = new ComponentResourceKey(typeof(ResourceKeys), "WarningIndicatorStyle");
		public static ComponentResourceKey WarningIndicatorStyle { get { return _WarningIndicatorStyle; } }

		private static ComponentResourceKey _SpinnerIndicatorStyle = new ComponentResourceKey(typeof(ResourceKeys), "SpinnerIndicatorStyle");
		/// <summary>
		/// The spinner and scalable spinner keys are separate ids with no relation in code.
		/// Defining one in a dictionary does not make the other resolvable.
		/// </summary>
		public static ComponentResourceKey SpinnerIndicatorStyle { get { return _SpinnerIndicatorStyle; } }

		private static ComponentResourceKey _ScalableSpinnerIndicatorStyle = new ComponentResourceKey(typeof(ResourceKeys), "ScalableSpinnerIndicatorStyle");
		public static ComponentResourceKey ScalableSpinnerIndicatorStyle { get { return _ScalableSpinnerIndicatorStyle; } }

		private static ComponentResourceKey _ScrollBarStyle = new ComponentResourceKey(typeof(ResourceKeys), "ScrollBarStyle");
		public static ComponentResourceKey ScrollBarStyle { get { return _ScrollBarStyle; } }

		private static ComponentResourceKey _ScrollViewerStyle = new ComponentResourceKey(typeof(ResourceKeys), "ScrollViewerStyle");
		public static ComponentResourceKey ScrollViewerStyle { get { return _ScrollViewerStyle; } }

		private static ComponentResourceKey _ScrollableContentStyle = new ComponentResourceKey(typeof(ResourceKeys), "ScrollableContentStyle");
		public static ComponentResourceKey ScrollableContentStyle { get { return _ScrollableContentStyle; } }

		private static ComponentResourceKey _CustomSortDataGridStyle = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridStyle");
		/// <summary>
		/// The grid, column header, template column button, cell and row style keys each carry
		/// their own id, so all five can be defined in one dictionary without replacing one
		/// another.
		/// </summary>
		public static ComponentResourceKey CustomSortDataGridStyle { get { return _CustomSortDataGridStyle; } }

		private static ComponentResourceKey _CustomSortDataGridColumnHeaderStyle = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridColumnHeaderStyle");
		public static ComponentResourceKey CustomSortDataGridColumnHeaderStyle { get { return _CustomSortDataGridColumnHeaderStyle; } }

		private static ComponentResourceKey _CustomSortDataGridTemplateColumnButtonStyle = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridTemplateColumnButtonStyle");
		public static ComponentResourceKey CustomSortDataGridTemplateColumnButtonStyle { get { return _CustomSortDataGridTemplateColumnButtonStyle; } }
		
		private static ComponentResourceKey _CustomSortDataGridCellStyle = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridCellStyle");
		public static ComponentResourceKey CustomSortDataGridCellStyle { get { return _CustomSortDataGridCellStyle; } }

		private static ComponentResourceKey _CustomSortDataGridRowStyle = 
			new ComponentResourceKey(typeof(ResourceKeys), "CustomSortDataGridRowStyle");
		public static ComponentResourceKey CustomSortDataGridRowStyle { get { return _CustomSortDataGridRowStyle; } }

		// text brush
		private static ComponentResourceKey _TitleTextForegroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "TitleTextForegroundBrush");
		/// <summary>
		/// Same contract as the one-line properties above: a getter over a field set once at type
		/// initialization. Only the formatting differs.
		/// </summary>
		public static ComponentResourceKey TitleTextForegroundBrush {
			get { return _TitleTextForegroundBrush; }
		}

		private static ComponentResourceKey _NormalTextForegroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "NormalTextForegroundBrush");
		public static ComponentResourceKey NormalTextForegroundBrush {
			get { return _NormalTextForegroundBrush; }
		}
		private static ComponentResourceKey _LabelTextForegroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "LabelTextForegroundBrush");
		public static ComponentResourceKey LabelTextForegroundBrush {
			get { return _LabelTextForegroundBrush; }
		}
		private static ComponentResourceKey _ValueTextForegroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "ValueTextForegroundBrush");
		public static ComponentResourceKey ValueTextForegroundBrush {
			get { return _ValueTextForegroundBrush; }
		}

		// text style
		private static ComponentResourceKey _TitleTextStyle = new ComponentResourceKey(typeof(ResourceKeys), "TitleTextStyle");
		/// <summary>
		/// The text style keys are separate from the text brush keys above. Whether a style uses
		/// one of those brushes is decided in the dictionary, not here.
		/// </summary>
		public static ComponentResourceKey TitleTextStyle {
			get { return _TitleTextStyle; }
		}

		private static ComponentResourceKey _NormalTextStyle = new ComponentResourceKey(typeof(ResourceKeys), "NormalTextStyle");
		public static ComponentResourceKey NormalTextStyle {
			get { return _NormalTextStyle; }
		}
		private static ComponentResourceKey _LabelTextStyle = new ComponentResourceKey(typeof(ResourceKeys), "LabelTextStyle");
		public static ComponentResourceKey LabelTextStyle {
			get { return _LabelTextStyle; }
		}
		private static ComponentResourceKey _ValueTextStyle = new ComponentResourceKey(typeof(ResourceKeys), "ValueTextStyle");
		public static ComponentResourceKey ValueTextStyle {
			get { return _ValueTextStyle; }
		}

		//Image Button
		private static ComponentResourceKey _ImageButtonForegroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "ImageButtonForegroundBrush");
		public static ComponentResourceKey ImageButtonForegroundBrush { get { return _ImageButtonForegroundBrush; } }
		
		private static ComponentResourceKey _ImageButtonBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "ImageButtonBackgroundBrush");
		public static ComponentResourceKey ImageButtonBackgroundBrush { get { return _ImageButtonBackgroundBrush; } }

		private static ComponentResourceKey _ImageButtonStyle = new ComponentResourceKey(typeof(ResourceKeys), "ImageButtonStyle");
		/// <summary>
		/// The image button key is unrelated to the CustomSortDataGridImageButtonStyle key earlier.
		/// The two ids differ, so each needs its own dictionary entry.
		/// </summary>
		public static ComponentResourceKey ImageButtonStyle { get { return _ImageButtonStyle; } }

		private static ComponentResourceKey _BusyIndicatorButtonStyle = new ComponentResourceKey(typeof(ResourceKeys), "BusyButtonStyle");
		/// <summary>
		/// The property is BusyIndicatorButtonStyle, but the id is "BusyButtonStyle". A dictionary
		/// entry must use the id, not the property name.
		/// </summary>
		public static ComponentResourceKey BusyIndicatorButtonStyle { get { return _BusyIndicatorButtonStyle; } }

		private static ComponentResourceKey _ProgressBarStyle = new ComponentResourceKey(typeof(ResourceKeys), "ProgressBarStyle");
		public static ComponentResourceKey ProgressBarStyle { get { return _ProgressBarStyle; } }

		private static ComponentResourceKey _ProgressBarForegroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "ProgressBarForegroundBrush");
		/// <summary>
		/// The progress bar foreground, background and border keys are looked up independently, so
		/// a missing entry for one does not affect the other two.
		/// </summary>
		public static ComponentResourceKey ProgressBarForegroundBrush { get { return _ProgressBarForegroundBrush; } }

		private static ComponentResourceKey _ProgressBarBackgroundBrush = new ComponentResourceKey(typeof(ResourceKeys), "ProgressBarBackgroundBrush");
		public static ComponentResourceKey ProgressBarBackgroundBrush { get { return _ProgressBarBackgroundBrush; } }

		private static ComponentResourceKey _ProgressBarBorderBrush = new ComponentResourceKey(typeof(ResourceKeys), "ProgressBarBorderBrush");
		public static ComponentResourceKey ProgressBarBorderBrush { get { return _ProgressBarBorderBrush; } }

		//
		// Misc 
		//
		private static ComponentResourceKey _CheckBoxStyle = new ComponentResourceKey(typeof(ResourceKeys), "CheckBoxStyle");
		public static ComponentResourceKey CheckBoxStyle { get { return _CheckBoxStyle; } }

		private static ComponentResourceKey _CheckBoxImageStyle = new ComponentResourceKey(typeof(ResourceKeys), "CheckboxImageStyle");
		/// <summary>
		/// The id spells "Checkbox" with a lowercase b, while the property and the nearby ids use
		/// "CheckBox". Because the id comparison is case-sensitive, the dictionary entry must use
		/// exactly this casing.
		/// </summary>
		public static ComponentResourceKey CheckBoxImageStyle { get { return _CheckBoxImageStyle; } }

		
		private static ComponentResourceKey _ErrorCheckBoxImageStyle = new ComponentResourceKey(typeof(ResourceKeys), "ErrorCheckBoxImageStyle");
		public static ComponentResourceKey ErrorCheckBoxImageStyle { get { return _ErrorCheckBoxImageStyle; } }

		private static ComponentResourceKey _InfoCheckBoxImageStyle = new ComponentResourceKey(typeof(ResourceKeys), "InfoCheckBoxImageStyle");
		/// <summary>
		/// The error and info checkbox image keys are separate ids from CheckboxImageStyle above,
		/// so each variant resolves only to its own entry.
		/// </summary>
		public static ComponentResourceKey InfoCheckBoxImageStyle { get { return _InfoCheckBoxImageStyle; } }

		// CheckList dialog
		private static ComponentResourceKey _CheckListButtonStyle = new ComponentResourceKey(typeof(ResourceKeys), "CheckListButtonStyle");
		/// <summary>
		/// Despite the section label above it, this key carries no link to CheckListDialogStyle. It
		/// is matched only by its own id.
		/// </summary>
		public static ComponentResourceKey CheckListButtonStyle { get { return _CheckListButtonStyle; } }

		private static ComponentResourceKey _DocumentViewerStyle = new ComponentResourceKey(typeof(ResourceKeys), "DocumentViewerStyle");
		public static ComponentResourceKey DocumentViewerStyle { get { return _DocumentViewerStyle; } }

		//
		//Navigation 
		//
		private static ComponentResourceKey _NavigationBarBrush = new ComponentResourceKey(typeof(ResourceKeys), "NavigationBarBrush");
		/// <summary>
		/// The navigation keys resolve through the same theme lookup as every other key here, via
		/// the assembly of the ResourceKeys type.
		/// </summary>
		public static ComponentResourceKey NavigationBarBrush { get { return _NavigationBarBrush; } }

		private static ComponentResourceKey _NavigationBarBorderBrush = new ComponentResourceKey(typeof(ResourceKeys), "NavigationBarBorderBrush");
		public static ComponentResourceKey NavigationBarBorderBrush { get { return _NavigationBarBorderBrush; } }

		private static ComponentResourceKey _HeaderImageButtonStyle = new ComponentResourceKey(typeof(ResourceKeys), "HeaderImageButtonStyle");
		public static ComponentResourceKey HeaderImageButtonStyle { get { return _HeaderImageButtonStyle; } }

		private static ComponentResourceKey _HeaderImageLeftButtonStyle = new ComponentResourceKey(typeof(ResourceKeys), "HeaderImageLeftButtonStyle");
		/// <summary>
		/// The left and right header image button keys are distinct from HeaderImageButtonStyle.
		/// Each of the three ids needs its own dictionary entry.
		/// </summary>
		public static ComponentResourceKey HeaderImageLeftButtonStyle { get { return _HeaderImageLeftButtonStyle; } }
		private static ComponentResourceKey _HeaderImageRightButtonStyle = new ComponentResourceKey(typeof(ResourceKeys), "HeaderImageRightButtonStyle");
		public static ComponentResourceKey HeaderImageRightButtonStyle { get { return _HeaderImageRightButtonStyle; } }
	}
}
