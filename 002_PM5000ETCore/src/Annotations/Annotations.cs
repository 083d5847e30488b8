using System;

namespace PM5000ET.Core.Annotations
{
    /// <summary>
    /// Can be applied to symbols of types derived from IEnumerable as well as to symbols of Task
    /// and Lazy classes to indicate that the value of a collection item, of the Task.Result property
    /// or of the Lazy.Value property can never be null.
    /// </summary>
    [AttributeUsage(
      AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
      AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class ItemNotNullAttribute : Attribute
    {
        /// <content>
        /// Can be applied to symbols of types derived from IEnumerable as well as to symbols of Task
        /// and Lazy classes to indicate that the value of a collection item, of the Task.Result property
        /// or of the Lazy.Value property can be null.
        /// </content>
        [AttributeUsage(
          AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
          AttributeTargets.Delegate | AttributeTargets.Field)]
        public sealed class ItemCanBeNullAttribute : Attribute
        {
        }
    }

    /// <summary>
    /// Indicates that marked element should be localized or not.
    /// </summary>
    /// <example><code>
    /// [LocalizationRequiredAttribute(true)]
    /// public class Foo {
    ///   private string str = "my string"; // Warning: Localizable string
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Initializes new instance of LocalizationRequiredAttribute.
        /// </summary>
        public LocalizationRequiredAttribute()
            : this(true)
        {
        }

        /// <summary>
        /// Initializes new instance of LocalizationRequiredAttribute.
        /// </summary>
        /// <param name="required">Indicates that marked element should be localized or not.</param>
        public LocalizationRequiredAttribute(bool required)
        {
            // Private setter: the value is fixed once the attribute is constructed.
            Required = required;
        }

        /// <summary>
        /// Gets value indicating whether element should be localized.
        /// </summary>
        public bool Required { get; private set; }
    }

    /// <summary>
    /// Indicates that marked symbol is used implicitly (e.g. via reflection, in external library).
    /// </summary>
    /// <remarks>Can be applied to: classes, structs, methods, constructors, properties, events, fields.</remarks>
    [AttributeUsage(
     AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field |
     AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate | AttributeTargets.Class |
     AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
        /// <summary>
        /// Initializes new instance of UsedImplicitlyAttribute.
        /// </summary>
        public UsedImplicitlyAttribute()
          : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
        {
        }

        /// <summary>
        /// Initializes new instance of UsedImplicitlyAttribute.
        /// </summary>
        public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
        {
            // The parameterless constructor passes both Default values, which are 7 for the use
            // kind and 1 for the target.
            UseKindFlags = useKindFlags;
            TargetFlags = targetFlags;
        }

        /// <summary>
        /// Gets value indicating what is meant to be used
        /// </summary>
        public ImplicitUseKindFlags UseKindFlags { get; private set; }

        /// <summary>
        /// Gets value indicating what is meant to be used
        /// </summary>
        public ImplicitUseTargetFlags TargetFlags { get; private set; }
    }

    /// <summary>
    /// Should be used on attributes and causes ReSharper
    /// to not mark symbols marked with such attributes as unused (as well as by other usage inspections)
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public sealed class MeansImplicitUseAttribute : Attribute
    {
        /// <summary>
        /// Initializes new instance of MeansImplicitUseAttribute.
        /// </summary>
        public MeansImplicitUseAttribute()
          : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
        {
        }

        /// <summary>
        /// Initializes new instance of MeansImplicitUseAttribute.
        /// </summary>
        public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
        {
            // Same flag pair as UsedImplicitlyAttribute; with the parameterless constructor both
            // are Default.
            UseKindFlags = useKindFlags;
            TargetFlags = targetFlags;
        }

        /// <summary>
        /// Gets value indicating what is meant to be used
        /// </summary>
        public ImplicitUseKindFlags UseKindFlags { get; private set; }

        /// <summary>
        /// Gets value indicating what is meant to be used
        /// </summary>
        public ImplicitUseTargetFlags TargetFlags { get; private set; }
    }

    /// <summary>
    /// Kinds of implicit use; values are single bits so they can be combined.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default = 1 | 2 | 4 = 7; it leaves out InstantiatedNoFixedConstructorSignature (8).
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,

        /// <summary> Indicates implicit assignment to a member </summary>
        Assign = 2,

        /// <summary> Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such. </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary> Indicates implicit instantiation of a type. </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Specify what is considered used implicitly
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default is the single flag Itself (1); Members is not included.
        /// </summary>
        Default = Itself,


        /// <summary>Members of entity marked with attribute are considered used</summary>
        Itself = 1,

        /// <summary> Fields of attribute type are considered used</summary>
        Members = 2,

        /// <summary>
        /// WithMembers is 1 | 2 = 3, both flags set.
        /// </summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    /// Marks a method that raises INotifyPropertyChanged.PropertyChanged for the property named by
    /// its string parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute() { }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }
}
