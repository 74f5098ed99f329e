// Stand-in for C1 FlexChart (C1.Xamarin.Forms.Chart, .Interaction and .Core): the chart's bindable properties and
// events as the app's XAML and code set them; the renderer is not rebuilt, so nothing is drawn and the label and
// tooltip events are raised by no one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace C1.Xamarin.Forms.Core
{
    public enum C1Easing { Linear }

    public class C1Animation
    {
        public TimeSpan Duration { get; set; }
        public C1Easing Easing { get; set; }
    }
}

namespace C1.Xamarin.Forms.Chart
{
    using C1.Xamarin.Forms.Core;

    /// <summary>
    /// Holds only two of FlexChart's chart types, so a type not listed here fails when XAML sets
    /// it.
    /// </summary>
    public enum ChartType { Column, Point }
    /// <summary>
    /// Lacks None, which FlexChart has and uses as the default selection mode, so SelectionMode
    /// here starts as Series.
    /// </summary>
    public enum ChartSelectionModeType { Series, Point }
    public enum ChartPositionType { Right, Top }
    public enum ChartLabelPosition { Bottom }
    public enum AnimationMode { Series, Point }

    static class Bindables
    {
        public static BindableProperty Create<TOwner, TValue>(string name, TValue defaultValue = default) =>
            BindableProperty.Create(name, typeof(TValue), typeof(TOwner), defaultValue);
    }

    public class ChartStyle : BindableObject
    {
        public static readonly BindableProperty FillProperty = Bindables.Create<ChartStyle, Color>(nameof(Fill), Color.Default);
        public static readonly BindableProperty StrokeThicknessProperty = Bindables.Create<ChartStyle, double>(nameof(StrokeThickness), 1.0);
        public Color Fill { get => (Color)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
    }

    public class ChartDataLabel : BindableObject
    {
        public static readonly BindableProperty PositionProperty = Bindables.Create<ChartDataLabel, ChartLabelPosition>(nameof(Position));
        public static readonly BindableProperty AngleProperty = Bindables.Create<ChartDataLabel, double>(nameof(Angle));
        public static readonly BindableProperty ContentProperty = Bindables.Create<ChartDataLabel, string>(nameof(Content));
        public ChartLabelPosition Position { get => (ChartLabelPosition)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public double Angle { get => (double)GetValue(AngleProperty); set => SetValue(AngleProperty, value); }
        public string Content { get => (string)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class AxisLabelLoadingEventArgs : EventArgs
    {
        public double Value { get; set; }
        public View Label { get; set; }
    }

    public class ChartAxis : BindableObject
    {
        public static readonly BindableProperty MajorGridProperty = Bindables.Create<ChartAxis, bool>(nameof(MajorGrid));
        public static readonly BindableProperty AxisLineProperty = Bindables.Create<ChartAxis, bool>(nameof(AxisLine), true);
        public static readonly BindableProperty TitleProperty = Bindables.Create<ChartAxis, string>(nameof(Title));
        public static readonly BindableProperty LabelAngleProperty = Bindables.Create<ChartAxis, double>(nameof(LabelAngle));
        public static readonly BindableProperty MaxProperty = Bindables.Create<ChartAxis, double>(nameof(Max), double.NaN);
        public bool MajorGrid { get => (bool)GetValue(MajorGridProperty); set => SetValue(MajorGridProperty, value); }
        public bool AxisLine { get => (bool)GetValue(AxisLineProperty); set => SetValue(AxisLineProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public double LabelAngle { get => (double)GetValue(LabelAngleProperty); set => SetValue(LabelAngleProperty, value); }
        public double Max { get => (double)GetValue(MaxProperty); set => SetValue(MaxProperty, value); }
        public event EventHandler<AxisLabelLoadingEventArgs> LabelLoading;
    }

    public class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = Bindables.Create<ChartSeries, IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty BindingProperty = Bindables.Create<ChartSeries, string>(nameof(Binding));
        public static readonly BindableProperty SeriesNameProperty = Bindables.Create<ChartSeries, string>(nameof(SeriesName));
        public static readonly BindableProperty ChartTypeProperty = Bindables.Create<ChartSeries, ChartType>(nameof(ChartType));
        public static readonly BindableProperty SymbolSizeProperty = Bindables.Create<ChartSeries, double>(nameof(SymbolSize), 10.0);
        public static readonly BindableProperty StyleProperty = Bindables.Create<ChartSeries, ChartStyle>(nameof(Style));
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string Binding { get => (string)GetValue(BindingProperty); set => SetValue(BindingProperty, value); }
        public string SeriesName { get => (string)GetValue(SeriesNameProperty); set => SetValue(SeriesNameProperty, value); }
        public ChartType ChartType { get => (ChartType)GetValue(ChartTypeProperty); set => SetValue(ChartTypeProperty, value); }
        public double SymbolSize { get => (double)GetValue(SymbolSizeProperty); set => SetValue(SymbolSizeProperty, value); }
        public ChartStyle Style { get => (ChartStyle)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
    }

    public class DataPoint
    {
        public double DataY { get; set; }
    }

    public class DataLabelLoadingEventArgs : EventArgs
    {
        public DataPoint DataPoint { get; set; }
        public View View { get; set; }
    }

    public class ChartHitTestInfo
    {
        public Point Point { get; set; }
    }

    public class ChartTooltipLoadingEventArgs : EventArgs
    {
        public ChartHitTestInfo HitTestInfo { get; set; }
        public View view { get; set; }
    }

    [ContentProperty(nameof(Series))]
    public class FlexChart : View
    {
        public static readonly BindableProperty ItemsSourceProperty = Bindables.Create<FlexChart, IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty BindingXProperty = Bindables.Create<FlexChart, string>(nameof(BindingX));
        public static readonly BindableProperty HeaderProperty = Bindables.Create<FlexChart, string>(nameof(Header));
        public static readonly BindableProperty HeaderAlignmentProperty = Bindables.Create<FlexChart, LayoutAlignment>(nameof(HeaderAlignment));
        public static readonly BindableProperty SelectionModeProperty = Bindables.Create<FlexChart, ChartSelectionModeType>(nameof(SelectionMode));
        public static readonly BindableProperty LegendToggleProperty = Bindables.Create<FlexChart, bool>(nameof(LegendToggle));
        public static readonly BindableProperty LegendPositionProperty = Bindables.Create<FlexChart, ChartPositionType>(nameof(LegendPosition), ChartPositionType.Right);
        public static readonly BindableProperty LegendOrientationProperty = Bindables.Create<FlexChart, StackOrientation>(nameof(LegendOrientation));
        public static readonly BindableProperty LegendTitleProperty = Bindables.Create<FlexChart, string>(nameof(LegendTitle));
        public static readonly BindableProperty LegendItemStyleProperty = Bindables.Create<FlexChart, ChartStyle>(nameof(LegendItemStyle));
        public static readonly BindableProperty LegendTitleStyleProperty = Bindables.Create<FlexChart, ChartStyle>(nameof(LegendTitleStyle));
        public static readonly BindableProperty AnimationModeProperty = Bindables.Create<FlexChart, AnimationMode>(nameof(AnimationMode));
        public static readonly BindableProperty PlotMarginProperty = Bindables.Create<FlexChart, Thickness>(nameof(PlotMargin));
        public static readonly BindableProperty PlotStyleProperty = Bindables.Create<FlexChart, ChartStyle>(nameof(PlotStyle));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public bool IsClippedToBounds { get; set; }
        public string BindingX { get => (string)GetValue(BindingXProperty); set => SetValue(BindingXProperty, value); }
        public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public LayoutAlignment HeaderAlignment { get => (LayoutAlignment)GetValue(HeaderAlignmentProperty); set => SetValue(HeaderAlignmentProperty, value); }
        public ChartSelectionModeType SelectionMode { get => (ChartSelectionModeType)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool LegendToggle { get => (bool)GetValue(LegendToggleProperty); set => SetValue(LegendToggleProperty, value); }
        public ChartPositionType LegendPosition { get => (ChartPositionType)GetValue(LegendPositionProperty); set => SetValue(LegendPositionProperty, value); }
        public StackOrientation LegendOrientation { get => (StackOrientation)GetValue(LegendOrientationProperty); set => SetValue(LegendOrientationProperty, value); }
        public string LegendTitle { get => (string)GetValue(LegendTitleProperty); set => SetValue(LegendTitleProperty, value); }
        public ChartStyle LegendItemStyle { get => (ChartStyle)GetValue(LegendItemStyleProperty); set => SetValue(LegendItemStyleProperty, value); }
        public ChartStyle LegendTitleStyle { get => (ChartStyle)GetValue(LegendTitleStyleProperty); set => SetValue(LegendTitleStyleProperty, value); }
        public AnimationMode AnimationMode { get => (AnimationMode)GetValue(AnimationModeProperty); set => SetValue(AnimationModeProperty, value); }
        public Thickness PlotMargin { get => (Thickness)GetValue(PlotMarginProperty); set => SetValue(PlotMarginProperty, value); }
        public ChartStyle PlotStyle { get => (ChartStyle)GetValue(PlotStyleProperty); set => SetValue(PlotStyleProperty, value); }

        public ChartAxis AxisX { get; set; } = new ChartAxis();
        public ChartAxis AxisY { get; set; } = new ChartAxis();
        public ChartDataLabel DataLabel { get; set; } = new ChartDataLabel();
        public IList<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();
        public C1Animation LoadAnimation { get; set; }

        public event EventHandler<DataLabelLoadingEventArgs> DataLabelsLoading;
        public event EventHandler<ChartTooltipLoadingEventArgs> ToolTipLoading;
    }
}

namespace C1.Xamarin.Forms.Chart.Interaction
{
    public enum GestureMode { Xy, Both }

    /// <summary>
    /// Only stores ZoomMode and attaches no gesture handling, unlike FlexChart's ZoomBehavior,
    /// which zooms the plot on pinch gestures.
    /// </summary>
    public class ZoomBehavior : Behavior<FlexChart>
    {
        public GestureMode ZoomMode { get; set; }
    }
}
