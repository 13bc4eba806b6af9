/*
 * Holds shared, ready-made event-args objects for seventeen property names. One static class
 * caches a PropertyChangingEventArgs per name and the other a PropertyChangedEventArgs per name,
 * with each field named exactly like the string it wraps. Code that raises INotifyPropertyChanging
 * or INotifyPropertyChanged notifications can pass these instances instead of allocating new args
 * on every change. Both classes list the same names in the same order, so a property that is added
 * or renamed needs a matching entry in each. The fields are created once when their class is first
 * used and, being readonly, are never replaced.
 */
namespace CommunityToolkit.Mvvm.ComponentModel.__Internals
{
    using global::System;
    using global::System.CodeDom.Compiler;
    using global::System.ComponentModel;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Marks the changing-args cache as tool-produced, has the debugger step over it, makes
    /// coverage tools skip it, and hides it from IntelliSense while leaving it callable within the
    /// assembly.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class __KnownINotifyPropertyChangingArgs
    {
        /// <summary>
        /// Each args object holds only its PropertyName, which cannot change after construction, so
        /// one instance can serve every notification for that name from any caller.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs UseRussian = new PropertyChangingEventArgs("UseRussian");
        /// <summary>
        /// The string must match the property name exactly, including case, for every entry here;
        /// otherwise listeners that compare PropertyName with a property ignore the notification.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs IsEnglish = new PropertyChangingEventArgs("IsEnglish");
        /// <summary>
        /// No entry uses a null or empty name, which listeners conventionally read as "all
        /// properties changed"; each entry here targets one property.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs HeaderText = new PropertyChangingEventArgs("HeaderText");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs NoResultsText = new PropertyChangingEventArgs("NoResultsText");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs LabelView = new PropertyChangingEventArgs("LabelView");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs LabelCategory = new PropertyChangingEventArgs("LabelCategory");
        /// <summary>
        /// Label and tooltip names are separate entries, so a property and its tooltip counterpart
        /// each need their own args object.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs CopyButtonLabel = new PropertyChangingEventArgs("CopyButtonLabel");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs CopyButtonTooltip = new PropertyChangingEventArgs("CopyButtonTooltip");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs CloseButtonLabel = new PropertyChangingEventArgs("CloseButtonLabel");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs UpdateChecksLabel = new PropertyChangingEventArgs("UpdateChecksLabel");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs UpdateChecksTooltip = new PropertyChangingEventArgs("UpdateChecksTooltip");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs CheckUpdatesNowLabel = new PropertyChangingEventArgs("CheckUpdatesNowLabel");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs CheckUpdatesNowTooltip = new PropertyChangingEventArgs("CheckUpdatesNowTooltip");
        /// <summary>
        /// The same name in both classes gives two distinct objects of different types, and they
        /// are not interchangeable, since each event expects its own args type.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs ElementName = new PropertyChangingEventArgs("ElementName");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs ElementCategory = new PropertyChangingEventArgs("ElementCategory");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs ElementId = new PropertyChangingEventArgs("ElementId");
        /// <summary>
        /// ViewName is the last entry; a new property is appended here and in the changed-args
        /// class under the same name.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangingEventArgs ViewName = new PropertyChangingEventArgs("ViewName");
    }

    /// <summary>
    /// Counterpart cache for PropertyChanged. By the interfaces' contract, changing args are raised
    /// before a value is stored and these after it, so a property usually uses the same-named entry
    /// from both classes.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class __KnownINotifyPropertyChangedArgs
    {
        /// <summary>
        /// Field order mirrors the changing-args class one to one, so comparing the two lists shows
        /// a missing or misspelled counterpart.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs UseRussian = new PropertyChangedEventArgs("UseRussian");
        /// <summary>
        /// Static readonly fields in a static class are initialized by the type initializer no
        /// later than the first read of any field, and they cannot be reassigned afterwards.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs IsEnglish = new PropertyChangedEventArgs("IsEnglish");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs HeaderText = new PropertyChangedEventArgs("HeaderText");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs NoResultsText = new PropertyChangedEventArgs("NoResultsText");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs LabelView = new PropertyChangedEventArgs("LabelView");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs LabelCategory = new PropertyChangedEventArgs("LabelCategory");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs CopyButtonLabel = new PropertyChangedEventArgs("CopyButtonLabel");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs CopyButtonTooltip = new PropertyChangedEventArgs("CopyButtonTooltip");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs CloseButtonLabel = new PropertyChangedEventArgs("CloseButtonLabel");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs UpdateChecksLabel = new PropertyChangedEventArgs("UpdateChecksLabel");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs UpdateChecksTooltip = new PropertyChangedEventArgs("UpdateChecksTooltip");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs CheckUpdatesNowLabel = new PropertyChangedEventArgs("CheckUpdatesNowLabel");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs CheckUpdatesNowTooltip = new PropertyChangedEventArgs("CheckUpdatesNowTooltip");
        /// <summary>
        /// Args carry only the name, not the old or new value, so a listener must read the property
        /// from the sender to get the current value.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs ElementName = new PropertyChangedEventArgs("ElementName");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs ElementCategory = new PropertyChangedEventArgs("ElementCategory");
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs ElementId = new PropertyChangedEventArgs("ElementId");
        /// <summary>
        /// Keep this list in step with the changing-args class; an entry present in only one class
        /// leaves that event without a cached object.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly PropertyChangedEventArgs ViewName = new PropertyChangedEventArgs("ViewName");
    }
}
