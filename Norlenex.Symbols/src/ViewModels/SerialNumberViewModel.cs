/*
 * Edits a serial-number range as separate Start, End and Format values, read from a symbol whose
 * Data is start=end=format, e.g. "1=100=0-999". Changing Format clears both bounds. DisplayStart
 * and DisplayEnd show the bounds rendered for the chosen format.
 */
namespace Norlenex.Symbols.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Norlenex.Symbols.Properties;
    using Utils.MVVM;

    public class SerialNumberViewModel : ObservableObject
    {
        public SerialNumberViewModel(Symbol serialNumber)
        {
            // Data needs at least three '='-separated parts. Format is set first because its
            // setter clears Start and End, which are assigned afterwards.
            var args = serialNumber.Data.Split('=');

            this.Format = args[2];
            this.Start = args[0];
            this.End = args[1];
        }

        public SerialNumberViewModel()
        {
        }

        /// <summary>
        /// Format choices; the "0-999" and "000-999" entries change how DisplayStart and DisplayEnd
        /// render values.
        /// </summary>
        List<string> _formats = new List<string>() { "0-999", "000-999", "a-z", "A-Z", "0.0-99.0", "0.00-99.00" };
        public List<string> Formats
        {
            get
            {
                return _formats;

            }
        }

        private string _format = "0-999";
        public string Format
        {
            get
            {
                return _format;
            }
            set
            {
                if (_format != value)
                {
                    _format = value;
                    OnPropertyChanged(() => Format);

                    // Bounds are cleared by writing the fields directly, then Start and End are
                    // notified explicitly.
                    _start = "";
                    _end = "";

                    OnPropertyChanged(() => Start);
                    OnPropertyChanged(() => End);
                }
            }
        }

        private string _start = "";
        public string Start
        {
            get
            {
                return _start;
            }
            set
            {
                if (_start != value)
                {
                    _start = value;
                    OnPropertyChanged(() => Start);
                }
            }
        }

        public string DisplayStart
        {
            get
            {
                if (_start == null)
                {
                    return "";
                }

                // For "000-999", values shorter than three chars are left-padded with zeros, e.g.
                // "7" becomes "007"; the padded text is stored back in _start, so Start returns it
                // afterwards.
                if (_format == "000-999")
                {
                    if (_start.Length < 3)
                    {
                        var len = _start.Length;
                        for (var i = len; i < 3; i++)
                        {
                            _start = "0" + _start;
                        }
                    }
                }
                else if (_format == "0-999")
                {
                    // For "0-999", an integer value loses its leading zeros, e.g. "007" shows as
                    // "7"; text that is not an integer is shown as stored.
                    var value = 0;
                    if (int.TryParse(_start, out value))
                    {
                        return value.ToString();
                    }
                }

                return _start;
            }
        }

        public string DisplayEnd
        {
            get
            {
                if (_end == null)
                {
                    return "";
                }

                // Same rules as DisplayStart applied to _end, including storing the padded value
                // back.
                if (_format == "000-999")
                {
                    if (_end.Length < 3)
                    {
                        var len = _end.Length;
                        for (var i = len; i < 3; i++)
                        {
                            _end = "0" + _end;
                        }
                    }
                }
                else if (_format == "0-999")
                {
                    var value = 0;
                    if (int.TryParse(_end, out value))
                    {
                        return value.ToString();
                    }
                }

                return _end;
            }
        }

        private string _end = "";
        public string End
        {
            get
            {
                return _end;
            }
            set
            {
                if (_end != value)
                {
                    _end = value;
                    OnPropertyChanged(() => End);
                }
            }
        }
    }
}
