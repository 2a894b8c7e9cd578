using System;

namespace Alvario.Common.Shared;

/// <inheritdoc />
/// <summary>
/// The default formatting for CMPC.
/// </summary>
public class CmpcFormattableString : FormattableString
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CmpcFormattableString"/> class.
    /// </summary>
    /// <param name="sourceStringKey">The source string key.</param>
    public CmpcFormattableString(string sourceStringKey)
    {
        SourceStringKey = sourceStringKey;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CmpcFormattableString"/> class.
    /// </summary>
    /// <param name="sourceStringKey">The source string key.</param>
    /// <param name="arguments">The arguments.</param>
    public CmpcFormattableString(string sourceStringKey, object[] arguments)
    {
        SourceStringKey = sourceStringKey;
        Arguments = arguments;
    }

    /// <summary>
    /// Gets the source string key.
    /// </summary>
    public string SourceStringKey { get; }

    /// <summary>
    /// Gets the objects formatted by the current instance.
    /// </summary>
    /// <returns>
    /// An object that contains zero or more objects to format.
    /// </returns>
    public object[] Arguments { get; }

    /// <summary>
    /// Gets the format string of the current instance.
    /// </summary>
    /// <returns>
    /// A format string that describes how to format the <see cref="P:System.FormattableString.ArgumentCount"/> argument of the <see cref="M:System.FormattableString.ToString(System.IFormatProvider)"/> method.
    /// </returns>
    public override string Format { get; }

    /// <summary>
    /// Gets the number of argument to format.
    /// </summary>
    /// <returns>
    /// The number of arguments to format in the current instance.
    /// </returns>
    public override int ArgumentCount => GetArguments().Length;

    /// <summary>
    /// Returns an argument to format.
    /// </summary>
    /// <param name="index">The index of the argument to return.</param>
    /// <returns>
    /// An object to format.
    /// </returns>
    public override object GetArgument(int index)
    {
        return GetArguments()[index];
    }

    /// <summary>
    /// Returns the arguments to format.
    /// </summary>
    /// <returns>
    /// An object array that contains zero or more objects to format.
    /// </returns>
    public override object[] GetArguments()
    {
        // Null arguments are reported as an empty array, so GetArgument on an instance built
        // without arguments throws on any index.
        return Arguments ?? new object[0];
    }

    /// <summary>
    /// Converts the value of the current instance to its equivalent string representation using the specified culture-specific formatting information.
    /// </summary>
    /// <param name="formatProvider">An object that supplies culture-specific formatting information.</param>
    /// <returns>
    /// A string whose value is the result of formatting the current instance using the specified format provider.
    /// </returns>
    public override string ToString(IFormatProvider formatProvider)
    {
        // Format is never assigned, so the source string key is used as the format string. With no
        // arguments, any "{0}" placeholder in the key makes string.Format throw.
        return string.Format(formatProvider, Format ?? SourceStringKey ?? string.Empty, GetArguments());
    }
}
