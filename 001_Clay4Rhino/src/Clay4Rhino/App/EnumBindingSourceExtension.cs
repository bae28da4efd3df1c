/*
 * Supplies the values of an enum type, or of a nullable enum, as an array that XAML can bind to.
 * EnumType must be set before ProvideValue runs. The setter rejects any type that is not an enum
 * once the nullable wrapper is removed.
 */
using System;
using System.Windows.Markup;
using LocalizationGlobal;

namespace Clay4Rhino.App
{
    public class EnumBindingSourceExtension : MarkupExtension
    {
        private Type _enumType;

        public EnumBindingSourceExtension()
        {
        }

        public EnumBindingSourceExtension(Type enumType)
        {
            EnumType = enumType;
        }

        public Type EnumType
        {
            get { return _enumType; }
            set
            {
                // Assigning the same type again does nothing. Null is accepted here and only fails
                // later, in ProvideValue.
                if (value != _enumType)
                {
                    if (null != value)
                    {
                        Type enumType = Nullable.GetUnderlyingType(value) ?? value;
                        if (!enumType.IsEnum)
                        {
                            throw new ArgumentException(Localization.BaseCommon._EnumTypeMustBeEnumType);
                        }
                    }
                    _enumType = value;
                }
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == _enumType)
            {
                throw new InvalidOperationException(Localization.BaseCommon._TheEnumTypeIsNotSet);
            }

            // Use the enum type to get the values
            Type actualEnumType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;
            Array enumValues = Enum.GetValues(actualEnumType);

            // For CapMode the first and third values swap places, so the third value is listed
            // first. This needs the enum to have at least three members.
            if (_enumType == typeof(CapMode))
            {
                object eab = enumValues.GetValue(0);
                enumValues.SetValue(enumValues.GetValue(2), 0);
                enumValues.SetValue(eab, 2);
            }

            if (actualEnumType == _enumType)
            {
                return enumValues;
            }

            // We need to construct a new array that copies the original enum values
            // but also contains a null entry.
            Array tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
            // For a nullable type the values start at index 1, and slot 0 keeps the array's
            // default element, so the result has one more entry than the enum.
            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }
    }

}
