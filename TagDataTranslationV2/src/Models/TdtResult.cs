using TagDataTranslationV2.Enums;

namespace TagDataTranslationV2.Models;

/// <summary>
/// The outcome of one translation step: a value, or an error message with its TDT exception type.
/// </summary>
public class TdtResult<T>
{
    public T Value { get; private init; }
    public string Error { get; private init; }
    public TDTTranslationExceptions? Exception { get; private init; }
    public bool IsError => Error != null;
    public bool IsSuccess => !IsError;

    public static TdtResult<T> Ok(T value) => new() { Value = value };
    public static TdtResult<T> Failure(string error, TDTTranslationExceptions? exception = null) => new() { Error = error, Exception = exception };
}
