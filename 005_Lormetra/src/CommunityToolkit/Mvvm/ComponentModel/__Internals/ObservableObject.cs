namespace CommunityToolkit.Mvvm.ComponentModel.__Internals
{
    using global::System;
    using global::System.CodeDom.Compiler;
    using global::System.ComponentModel;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// There is one field per property name. The changed-args class below lists the same names in
    /// the same order, so a new name belongs in both.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class __KnownINotifyPropertyChangingArgs
    {
        /// <summary>
        /// Hidden from IntelliSense. As readonly, each field can be set only in a static
        /// initializer or static constructor.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs UseRussian;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs IsEnglish;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs HeaderText;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs NoResultsText;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs LabelView;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs LabelCategory;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs CopyButtonLabel;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs CopyButtonTooltip;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs CloseButtonLabel;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs UpdateChecksLabel;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs UpdateChecksTooltip;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs CheckUpdatesNowLabel;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs CheckUpdatesNowTooltip;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs ElementName;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs ElementCategory;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs ElementId;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs ViewName;
    }

    /// <summary>
    /// Matches the changing-args class name for name, giving each entry a counterpart for the event
    /// raised after the change.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class __KnownINotifyPropertyChangedArgs
    {
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs UseRussian;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs IsEnglish;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs HeaderText;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs NoResultsText;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs LabelView;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs LabelCategory;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs CopyButtonLabel;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs CopyButtonTooltip;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs CloseButtonLabel;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs UpdateChecksLabel;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs UpdateChecksTooltip;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs CheckUpdatesNowLabel;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs CheckUpdatesNowTooltip;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs ElementName;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs ElementCategory;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs ElementId;
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs ViewName;
    }
}
