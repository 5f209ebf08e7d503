/*
 * Pairs a value with a cached string form, so callers can read the text without converting each
 * time. StringableValue<T> refreshes its string whenever Value is set, but ValueAsString can also
 * be set on its own. StringableDigit limits the value to 0–9 and takes its text from a shared
 * table.
 */
using System;

namespace TD
{
  public class StringableValue<T>
  {
    T _value = default(T);
    public T Value
    {
      get { return _value; }
      set
      {
        _value = value;
        _valueAsString = value.ToString();
      }
    }

    string _valueAsString = string.Empty;
    public string ValueAsString
    {
      get { return _valueAsString; }
      set { _valueAsString = value; }
    }

    public StringableValue()
    {
    }

    public StringableValue(T value)
    {
      Value = value;
    }

    public static explicit operator T(StringableValue<T> value)
    {
      return value.Value;
    }
  }

  public class StringableDigit
  {
    /// <summary>
    /// Strings for 0 to 9, built on the first constructor call and shared by all instances.
    /// </summary>
    static string[] _digits;
    static void Initialize()
    {
      if (_digits == null)
      {
        _digits = new string[10];
        for (int i = 0; i < 10; ++i)
          _digits[i] = i.ToString();
      }
    }

    byte _value;
    public byte Value
    {
      get { return _value; }
      set {
        // A byte cannot be negative, so this check alone keeps the value within 0–9.
        if(value >= 10)
          throw new Exception("Valid digits are 0 - 9");
        _value = value;
        _valueAsString = _digits[_value];
      }
    }

    string _valueAsString;
    public string ValueAsString
    {
      get { return _valueAsString; }
      // Setting the text directly resets the value to 0, so the two can differ.
      set
      {
        _valueAsString = value;
        _value = 0;
      }
    }

    public StringableDigit()
    {
      Initialize();
      Reset();
    }

    public void Reset()
    {
      _valueAsString = string.Empty;
      _value = 0;
    }
  }
}
