/*
 * Supplies per-type hooks for the partial class XamlTypeInfoProvider, switching off warnings 1591,
 * 0105 and 67 for the lines that follow. The hooks come in three kinds: factories that build an
 * instance through a parameterless constructor and return it as object, routines that force a
 * type's static constructor to run, and adders that put one entry into a dictionary or collection
 * whose element type is fixed here. None of the methods keeps state of its own; each works only on
 * its arguments and the one type it names, so they can be called in any order and more than once.
 * Exceptions from constructors, static constructors, casts and Add calls are not caught, so each
 * reaches whoever made the call.
 */
#pragma warning disable 1591
#pragma warning disable 0105
#pragma warning disable 67

namespace Braratec.Braratec_XamlTypeInfo {
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Interop;
    using Microsoft.UI.Xaml.Markup;

    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using Windows.UI.Xaml.Interop;

    internal partial class XamlTypeInfoProvider
    {
        /// <summary>
        /// Builds a new ScrollPresenter through its parameterless constructor and returns it typed
        /// as object, so a caller holding only a type entry can still create the element. Each call
        /// yields a separate instance, and a constructor exception passes straight to the caller.
        /// </summary>
        private object Activate_96_ScrollPresenter()
        {
            return new global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter();
        }
        /// <summary>
        /// Same factory shape for a library type: every call returns a brand-new AttachedDropShadow
        /// carrying whatever its constructor sets, never a shared one, so settings applied to it
        /// affect only the element that receives it.
        /// </summary>
        private object Activate_101_AttachedDropShadow()
        {
            return new global::CommunityToolkit.WinUI.UI.AttachedDropShadow();
        }
        /// <summary>
        /// Creating one of the application's own views here runs that view's whole constructor at
        /// the moment the element is requested, so any work or failure inside that constructor
        /// shows up from this call.
        /// </summary>
        private object Activate_104_SelectPhotosControl()
        {
            return new global::Braratec.Views.SelectPhotosControl();
        }
        /// <summary>
        /// Returns a new ImageEx; the object is boxed as object only by the return type, so the
        /// caller casts it back to the control type before setting properties.
        /// </summary>
        private object Activate_105_ImageEx()
        {
            return new global::CommunityToolkit.WinUI.UI.Controls.ImageEx();
        }
        /// <summary>
        /// Same pattern for ProgressBar: no arguments are passed, so any value other than the
        /// constructor's default must be set on the returned object afterwards.
        /// </summary>
        private object Activate_113_ProgressBar()
        {
            return new global::Microsoft.UI.Xaml.Controls.ProgressBar();
        }
        /// <summary>
        /// Only constructs the PlayPhotosWindow object; nothing here activates or shows it, so
        /// making the window visible is left to whoever receives the object.
        /// </summary>
        private object Activate_117_PlayPhotosWindow()
        {
            return new global::Braratec.Views.Wins.PlayPhotosWindow();
        }
        /// <summary>
        /// Returns a new ColorPicker; as with the other factories, two calls give two independent
        /// pickers with separate state.
        /// </summary>
        private object Activate_119_ColorPicker()
        {
            return new global::Microsoft.UI.Xaml.Controls.ColorPicker();
        }
        /// <summary>
        /// Constructs a SplashWindow without showing it; the window's constructor runs in full
        /// during this call.
        /// </summary>
        private object Activate_124_SplashWindow()
        {
            return new global::Braratec.Views.SplashWindow();
        }
        /// <summary>
        /// Returns a new TreeViewNode, the same item type that VectorAdd_126_IList adds into a node
        /// list further down.
        /// </summary>
        private object Activate_125_TreeViewNode()
        {
            return new global::Microsoft.UI.Xaml.Controls.TreeViewNode();
        }
        /// <summary>
        /// RuntimeHelpers.RunClassConstructor runs the static constructor behind the type handle if
        /// it has not run yet, and the runtime runs that constructor at most once per type, so
        /// repeat calls do nothing more. If the static constructor throws, the error arrives as
        /// TypeInitializationException and the type stays unusable afterwards.
        /// </summary>
        private void StaticInitializer_0_XamlControlsResources()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources).TypeHandle);
        }
        /// <summary>
        /// Forcing the class constructor here, instead of waiting for the first use, makes the
        /// type's static fields exist before the caller goes on to read them.
        /// </summary>
        private void StaticInitializer_4_MicaBackdrop()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Media.MicaBackdrop).TypeHandle);
        }
        /// <summary>
        /// MicaKind is an enum, and an enum cannot declare a static constructor, so this call has
        /// nothing of its own to run and simply returns.
        /// </summary>
        private void StaticInitializer_6_MicaKind()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Composition.SystemBackdrops.MicaKind).TypeHandle);
        }
        /// <summary>
        /// The handle belongs to the abstract base type System.Enum; the call needs only a type
        /// handle, so abstract and base types are accepted just like concrete ones.
        /// </summary>
        private void StaticInitializer_7_Enum()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle);
        }
        /// <summary>
        /// ValueType gets the same treatment; running its class constructor does not run any
        /// derived struct's, which is why struct types below get calls of their own.
        /// </summary>
        private void StaticInitializer_8_ValueType()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle);
        }
        /// <summary>
        /// From here on, the application's view types are each prepared separately, so a failure in
        /// one type's static constructor leaves the others unaffected.
        /// </summary>
        private void StaticInitializer_9_Toast()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.Toast).TypeHandle);
        }
        private void StaticInitializer_11_PhotoFrameView()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.PhotoFrames.PhotoFrameView).TypeHandle);
        }
        private void StaticInitializer_12_PreviewPictureControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.PreviewPictureControl).TypeHandle);
        }
        private void StaticInitializer_13_PhotoAlbumControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.PhotoAlbumControl).TypeHandle);
        }
        private void StaticInitializer_14_DuibiTeachingControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.DuibiTeachingControl).TypeHandle);
        }
        /// <summary>
        /// A constructed generic type has static state apart from other instantiations, so this
        /// prepares ObservableCollection&lt;DuibiImage&gt; only and does nothing for any other
        /// element type.
        /// </summary>
        private void StaticInitializer_15_ObservableCollection()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::Braratec.Views.DuibiImage>).TypeHandle);
        }
        /// <summary>
        /// Collection&lt;DuibiImage&gt; is the base class of the type prepared just above; running
        /// a derived type's static constructor does not run the base's, so the base needs this
        /// separate call.
        /// </summary>
        private void StaticInitializer_16_Collection()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::Braratec.Views.DuibiImage>).TypeHandle);
        }
        private void StaticInitializer_17_DuibiImage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.DuibiImage).TypeHandle);
        }
        /// <summary>
        /// ObservableObject comes from the MVVM toolkit; preparing it here touches only its own
        /// static state and not that of any class derived from it.
        /// </summary>
        private void StaticInitializer_18_ObservableObject()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.Mvvm.ComponentModel.ObservableObject).TypeHandle);
        }
        private void StaticInitializer_22_DuibiControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.DuibiControl).TypeHandle);
        }
        private void StaticInitializer_23_EraseControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.EraseControl).TypeHandle);
        }
        private void StaticInitializer_24_WriteControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.WriteControl).TypeHandle);
        }
        private void StaticInitializer_25_MicroPhoneControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.MicroPhoneControl).TypeHandle);
        }
        private void StaticInitializer_26_AdjustControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.AdjustControl).TypeHandle);
        }
        private void StaticInitializer_27_SettingControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.SettingControl).TypeHandle);
        }
        private void StaticInitializer_28_DrawingSurface()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.DrawingSurface).TypeHandle);
        }
        /// <summary>
        /// WriteType lives in Braratec.Core.Models, apart from the views; its static constructor,
        /// if it has one, runs through the same single-run rule as every type here.
        /// </summary>
        private void StaticInitializer_31_WriteType()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Models.WriteType).TypeHandle);
        }
        /// <summary>
        /// Windows.UI.Color is a struct; RunClassConstructor accepts value types too, and when a
        /// struct declares no static constructor the call has nothing to run.
        /// </summary>
        private void StaticInitializer_32_Color()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle);
        }
        /// <summary>
        /// Preparing MainWindow creates no window: only its static constructor, if present, runs,
        /// and no instance exists after this returns.
        /// </summary>
        private void StaticInitializer_35_MainWindow()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.MainWindow).TypeHandle);
        }
        private void StaticInitializer_39_ComboBoxHelper()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ComboBoxHelper).TypeHandle);
        }
        private void StaticInitializer_42_AnimatedIcon()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.AnimatedIcon).TypeHandle);
        }
        /// <summary>
        /// The handle here is an interface's; interfaces are accepted as well, and a static
        /// constructor runs only if the interface declares one.
        /// </summary>
        private void StaticInitializer_44_IAnimatedVisualSource2()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.IAnimatedVisualSource2).TypeHandle);
        }
        private void StaticInitializer_47_AnimatedChevronDownSmallVisualSource()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.AnimatedVisuals.AnimatedChevronDownSmallVisualSource).TypeHandle);
        }
        /// <summary>
        /// IReadOnlyDictionary&lt;string, double&gt; is a closed generic interface, prepared for
        /// exactly these two type arguments and no others.
        /// </summary>
        private void StaticInitializer_48_IReadOnlyDictionary()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IReadOnlyDictionary<string, double>).TypeHandle);
        }
        /// <summary>
        /// The calls from here through StaticInitializer_71_Adjust2Num all target converter types
        /// in Braratec.Core.Converters, each forced on its own so one failing static constructor
        /// stays isolated from the rest.
        /// </summary>
        private void StaticInitializer_49_DirectionType2FlowDirection()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.DirectionType2FlowDirection).TypeHandle);
        }
        private void StaticInitializer_50_ReVertDirectionType2FlowDirection()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.ReVertDirectionType2FlowDirection).TypeHandle);
        }
        private void StaticInitializer_51_DirectionType2Angle()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.DirectionType2Angle).TypeHandle);
        }
        private void StaticInitializer_52_DirectionType2HorizontalAlignment()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.DirectionType2HorizontalAlignment).TypeHandle);
        }
        private void StaticInitializer_53_BraratecType2Bool()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.BraratecType2Bool).TypeHandle);
        }
        private void StaticInitializer_54_ReVertBraratecType2Bool()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.ReVertBraratecType2Bool).TypeHandle);
        }
        private void StaticInitializer_55_BraratecType2Visibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.BraratecType2Visibility).TypeHandle);
        }
        private void StaticInitializer_56_ReVertBraratecType2Visibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.ReVertBraratecType2Visibility).TypeHandle);
        }
        private void StaticInitializer_57_Bool2Visibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.Bool2Visibility).TypeHandle);
        }
        private void StaticInitializer_58_ReVertBool2Visibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.ReVertBool2Visibility).TypeHandle);
        }
        /// <summary>
        /// RevertBool is prepared like its neighbours; whether a converter's static constructor has
        /// already run makes no difference, since the runtime skips it the second time.
        /// </summary>
        private void StaticInitializer_59_RevertBool()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.RevertBool).TypeHandle);
        }
        private void StaticInitializer_60_Null2Visibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.Null2Visibility).TypeHandle);
        }
        private void StaticInitializer_61_ReVertNull2Visibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.ReVertNull2Visibility).TypeHandle);
        }
        private void StaticInitializer_62_WhiteBalanceType2Bool()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.WhiteBalanceType2Bool).TypeHandle);
        }
        private void StaticInitializer_63_AdjustValue2FormatString()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.AdjustValue2FormatString).TypeHandle);
        }
        private void StaticInitializer_64_VolumeValue2FormatString()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.VolumeValue2FormatString).TypeHandle);
        }
        private void StaticInitializer_65_String2IsEnable()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.String2IsEnable).TypeHandle);
        }
        private void StaticInitializer_66_UpdateDownLoadType2Visibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.UpdateDownLoadType2Visibility).TypeHandle);
        }
        private void StaticInitializer_67_NullIsEnable()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.NullIsEnable).TypeHandle);
        }
        private void StaticInitializer_68_String2Visibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.String2Visibility).TypeHandle);
        }
        private void StaticInitializer_69_ReVertString2Visibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.ReVertString2Visibility).TypeHandle);
        }
        private void StaticInitializer_70_String2ImageSourceVisibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.String2ImageSourceVisibility).TypeHandle);
        }
        private void StaticInitializer_71_Adjust2Num()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Core.Converters.Adjust2Num).TypeHandle);
        }
        private void StaticInitializer_78_AboutControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.AboutControl).TypeHandle);
        }
        private void StaticInitializer_79_ImageView()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.ImageView).TypeHandle);
        }
        private void StaticInitializer_80_LanguageViewModel()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.ViewModels.LanguageViewModel).TypeHandle);
        }
        private void StaticInitializer_81_DuibiPreviewPictureControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.DuibiPreviewPictureControl).TypeHandle);
        }
        private void StaticInitializer_82_AutoLayout()
        {
            // Prepares AutoLayout only; the nested LayoutMode type is handled by the next method.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Controls.AutoLayout).TypeHandle);
        }
        private void StaticInitializer_83_LayoutMode()
        {
            // LayoutMode is nested inside AutoLayout, yet nesting shares no static constructor:
            // running AutoLayout's leaves LayoutMode's unrun, so each one needs its own call.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Controls.AutoLayout.LayoutMode).TypeHandle);
        }
        private void StaticInitializer_84_ExitControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.ExitControl).TypeHandle);
        }
        private void StaticInitializer_85_ScrollView()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ScrollView).TypeHandle);
        }
        /// <summary>
        /// The scrolling enums that follow, like MicaKind, cannot declare static constructors, so
        /// each of these calls returns without running anything.
        /// </summary>
        private void StaticInitializer_88_ScrollingScrollBarVisibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ScrollingScrollBarVisibility).TypeHandle);
        }
        private void StaticInitializer_89_ScrollingScrollMode()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ScrollingScrollMode).TypeHandle);
        }
        private void StaticInitializer_90_ScrollingContentOrientation()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ScrollingContentOrientation).TypeHandle);
        }
        private void StaticInitializer_91_CompositionPropertySet()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Composition.CompositionPropertySet).TypeHandle);
        }
        /// <summary>
        /// CompositionObject is the base of CompositionPropertySet, prepared just above; as with
        /// Collection, the base type's static constructor is forced by a separate call.
        /// </summary>
        private void StaticInitializer_92_CompositionObject()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Composition.CompositionObject).TypeHandle);
        }
        private void StaticInitializer_93_ScrollingChainMode()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ScrollingChainMode).TypeHandle);
        }
        private void StaticInitializer_94_ScrollingRailMode()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ScrollingRailMode).TypeHandle);
        }
        private void StaticInitializer_95_ScrollingInputKinds()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ScrollingInputKinds).TypeHandle);
        }
        /// <summary>
        /// Unlike Activate_96_ScrollPresenter, this creates no object and only prepares the type,
        /// so the two are independent and can be called in either order.
        /// </summary>
        private void StaticInitializer_96_ScrollPresenter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter).TypeHandle);
        }
        private void StaticInitializer_98_ScrollingInteractionState()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ScrollingInteractionState).TypeHandle);
        }
        private void StaticInitializer_100_ScrollingZoomMode()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ScrollingZoomMode).TypeHandle);
        }
        private void StaticInitializer_101_AttachedDropShadow()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.AttachedDropShadow).TypeHandle);
        }
        /// <summary>
        /// AttachedShadowBase is the base type of the AttachedDropShadow prepared just above, and
        /// needs its own call for the same base-class reason given for Collection.
        /// </summary>
        private void StaticInitializer_102_AttachedShadowBase()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.AttachedShadowBase).TypeHandle);
        }
        private void StaticInitializer_103_Effects()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Effects).TypeHandle);
        }
        private void StaticInitializer_104_SelectPhotosControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.SelectPhotosControl).TypeHandle);
        }
        private void StaticInitializer_105_ImageEx()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.ImageEx).TypeHandle);
        }
        private void StaticInitializer_106_ImageExBase()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.ImageExBase).TypeHandle);
        }
        /// <summary>
        /// Thickness is a struct in Microsoft.UI.Xaml, distinct from the Windows.UI.Color struct
        /// above, and is prepared on its own handle.
        /// </summary>
        private void StaticInitializer_107_Thickness()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Thickness).TypeHandle);
        }
        private void StaticInitializer_111_TimeLapsePhotoControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.TimeLapsePhotoControl).TypeHandle);
        }
        private void StaticInitializer_112_TipControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.TipControl).TypeHandle);
        }
        private void StaticInitializer_113_ProgressBar()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar).TypeHandle);
        }
        private void StaticInitializer_115_ProgressBarTemplateSettings()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings).TypeHandle);
        }
        private void StaticInitializer_116_UpdateControl()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.UpdateControl).TypeHandle);
        }
        /// <summary>
        /// Running the static constructor of PlayPhotosWindow opens nothing; only
        /// Activate_117_PlayPhotosWindow builds an instance.
        /// </summary>
        private void StaticInitializer_117_PlayPhotosWindow()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.Wins.PlayPhotosWindow).TypeHandle);
        }
        private void StaticInitializer_118_PreviewWindow()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.Wins.PreviewWindow).TypeHandle);
        }
        private void StaticInitializer_119_ColorPicker()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ColorPicker).TypeHandle);
        }
        private void StaticInitializer_120_ColorSpectrumShape()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ColorSpectrumShape).TypeHandle);
        }
        private void StaticInitializer_121_ColorSpectrumComponents()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ColorSpectrumComponents).TypeHandle);
        }
        /// <summary>
        /// Nullable&lt;Color&gt; is a constructed generic struct separate from Color itself, so it
        /// is prepared apart from the earlier call for Color.
        /// </summary>
        private void StaticInitializer_123_Nullable()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(System.Nullable<global::Windows.UI.Color>).TypeHandle);
        }
        private void StaticInitializer_124_SplashWindow()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Braratec.Views.SplashWindow).TypeHandle);
        }
        private void StaticInitializer_125_TreeViewNode()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
        }
        /// <summary>
        /// IList&lt;TreeViewNode&gt; is the same closed interface that VectorAdd_126_IList casts
        /// through, prepared here on its own handle.
        /// </summary>
        private void StaticInitializer_126_IList()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
        }
        /// <summary>
        /// Treats the instance as IDictionary&lt;object, object&gt; and adds one entry; an instance
        /// of any other shape fails the cast with InvalidCastException before anything is added.
        /// IDictionary.Add, unlike the indexer, is specified to reject a key that is already
        /// present, so a repeated key surfaces as an error instead of replacing the earlier item.
        /// </summary>
        private void MapAdd_0_XamlControlsResources(object instance, object key, object item)
        {
            global::System.Collections.Generic.IDictionary<object, object> collection = (global::System.Collections.Generic.IDictionary<object, object>) instance;
            // The locals add no conversion: key and item pass through as plain objects, so any key
            // type is allowed here, and checking the key is left entirely to the dictionary's Add.
            object key_0 = key;
            object item_0 = item;
            collection.Add(key_0, item_0);
        }
        /// <summary>
        /// Adds one DuibiImage to an ObservableCollection through ICollection&lt;DuibiImage&gt;;
        /// Collection&lt;T&gt;.Add calls the virtual InsertItem, so the ObservableCollection
        /// override still raises CollectionChanged even though the call goes through the interface.
        /// </summary>
        private void VectorAdd_15_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::Braratec.Views.DuibiImage> collection = (global::System.Collections.Generic.ICollection<global::Braratec.Views.DuibiImage>) instance;
            // The instance is cast first and the item second; an item of another type throws
            // InvalidCastException here, before the collection has changed, so a failed add leaves
            // the collection as it was.
            global::Braratec.Views.DuibiImage item_0 = (global::Braratec.Views.DuibiImage)item;
            collection.Add(item_0);
        }
        /// <summary>
        /// Same steps for a plain Collection&lt;DuibiImage&gt;, whose InsertItem stores the item
        /// without raising any change notification.
        /// </summary>
        private void VectorAdd_16_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::Braratec.Views.DuibiImage> collection = (global::System.Collections.Generic.ICollection<global::Braratec.Views.DuibiImage>) instance;
            global::Braratec.Views.DuibiImage item_0 = (global::Braratec.Views.DuibiImage)item;
            collection.Add(item_0);
        }
        /// <summary>
        /// Adds one TreeViewNode to an IList&lt;TreeViewNode&gt;; the cast to
        /// ICollection&lt;TreeViewNode&gt; works for any such list because IList&lt;T&gt; extends
        /// ICollection&lt;T&gt;.
        /// </summary>
        private void VectorAdd_126_IList(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode> collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode>) instance;
            // An item that is not a TreeViewNode fails this cast with InvalidCastException, so the
            // list stays unchanged; Add then places the node wherever that list puts added items.
            global::Microsoft.UI.Xaml.Controls.TreeViewNode item_0 = (global::Microsoft.UI.Xaml.Controls.TreeViewNode)item;
            collection.Add(item_0);
        }
    }
}

#pragma warning restore 1591
