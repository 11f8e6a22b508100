/*
 * Exposes a BarCode model to data binding: Text, CodeSystem and TextPosition read and write the
 * model directly and raise change notifications. An encoder matching the current code system is
 * created on first use and replaced whenever CodeSystem changes. GetLength, IsValid and Geometry
 * each copy Text into that shared encoder before asking it anything, so their results follow the
 * current text. SymbolsManager uses GetLength to size a rendered barcode and sets FontSize for its
 * caption, while GetImageSource goes back through SymbolsManager to render the model.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Utils.MVVM;
using Norlenex.BarCodes;
using Norlenex.BarCodes.Encoders;

namespace Norlenex.Symbols.ViewModels
{
    public class BarCodeViewModel : ObservableObject
    {
        public BarCodeViewModel()
        {
            // Starts from a new Code128 model with no data.
            this.Model = new BarCode() { CodeSystem = BarCodeSystem.Code128 };
        }

        public BarCodeViewModel(BarCode barCode)
        {
            // Keeps the given instance, so edits made here change that BarCode for everyone
            // holding it.
            this.Model = barCode;
        }

        public BarCode Model { get; protected set; }

        public string Text
        {
            get
            {
                return Model.Data;
            }
            set
            {
                if (Model.Data != value)
                {
                    Model.Data = value;
                    OnPropertyChanged(() => Text);
                    // IsValid depends on the text, so bindings to it are refreshed too.
                    OnPropertyChanged(() => IsValid);
                }
            }
        }

        /// <summary>
        /// Code systems offered for selection, shared by all instances; each one has a case in
        /// GetEncoder.
        /// </summary>
        static List<BarCodeSystem> _codeSystems = new List<BarCodeSystem>()
        {
            BarCodeSystem.Code128,
            BarCodeSystem.Code128A,
            BarCodeSystem.Code128B,
            BarCodeSystem.Code128C, 
            BarCodeSystem.Code25,
            BarCodeSystem.Code39,
            BarCodeSystem.Code93,
            BarCodeSystem.Codabar,
            BarCodeSystem.DataMatrix,
            BarCodeSystem.AztecCode,
            BarCodeSystem.EAN8,
            BarCodeSystem.EAN13,
            BarCodeSystem.EANUCC128,
            BarCodeSystem.UPCA,
            BarCodeSystem.UPCE,
            BarCodeSystem.RSS14,
        };

        public List<BarCodeSystem> CodeSystems
        {
            get
            {
                return _codeSystems;
            }
        }

        public BarCodeSystem CodeSystem
        {
            get
            {
                return Model.CodeSystem;
            }
            set
            {
                if (Model.CodeSystem != value)
                {
                    Model.CodeSystem = value;
                    // The encoder is rebuilt right after the model changes, so the next GetLength,
                    // IsValid or Geometry uses the new system.
                    _encoder = GetEncoder(CodeSystem);
                    OnPropertyChanged(() => CodeSystem);
                    OnPropertyChanged(() => IsValid);
                }
            }
        }

        private EncoderBase _encoder;
		public EncoderBase BarCodeEncoder
		{
			get
			{
                // Created lazily; while GetEncoder returns null the lookup is repeated on every
                // access.
                if (_encoder == null)
                {
                    _encoder = GetEncoder(CodeSystem);
                }
				return _encoder;
			}
		}

        /// <summary>
        /// Six systems go to ZXingEncoder, told which system to produce; the rest have their own
        /// encoders. Plain Code128 leaves the character set to Code128Encoder, and values not
        /// listed give null. Virtual so subclasses can change the mapping.
        /// </summary>
        protected virtual EncoderBase GetEncoder(BarCodeSystem barCodeSystem)
        {
            switch (barCodeSystem)
            {
                case BarCodeSystem.Codabar:
                    return new ZXingEncoder() { CodeSystem = barCodeSystem };
                case BarCodeSystem.Code25:
                    return new Code25Encoder();
                case BarCodeSystem.Code39:
                    return new ZXingEncoder() { CodeSystem = barCodeSystem };
                case BarCodeSystem.Code93:
                    return new ZXingEncoder() { CodeSystem = barCodeSystem };
                case BarCodeSystem.Code128:
                    return new Code128Encoder();
                case BarCodeSystem.Code128A:
                    return new Code128Encoder() { CharSet = Code128CharSet.A };
                case BarCodeSystem.Code128B:
                    return new Code128Encoder() { CharSet = Code128CharSet.B };
                case BarCodeSystem.Code128C:
                    return new Code128Encoder() { CharSet = Code128CharSet.C };

                case BarCodeSystem.EAN8:
                    return new EAN8Encoder();

                case BarCodeSystem.EAN13:
                    return new EAN13Encoder();

                case BarCodeSystem.EANUCC128:
                    return new ZXingEncoder() { CodeSystem = barCodeSystem };

                case BarCodeSystem.DataMatrix:
                    return new ZXingEncoder() { CodeSystem = barCodeSystem };
                case BarCodeSystem.AztecCode:
                    return new ZXingEncoder() { CodeSystem = barCodeSystem };

                case BarCodeSystem.RSS14:
                    return new RSS14Encoder();

                case BarCodeSystem.UPCA:
                    return new UPCAEncoder();

                case BarCodeSystem.UPCE:
                    return new UPCEEncoder();

            }

            return null;
        }

		static List<TextPosition> _textPositions = new List<TextPosition>(){ 
            TextPosition.None,
            TextPosition.Bottom, 
            TextPosition.Top };

        public List<TextPosition> TextPositions
        {
            get
            {
                return _textPositions;
            }
        }

        public TextPosition TextPosition
        {
            get
            {
                return Model.TextPosition;
            }
            set
            {
                if (Model.TextPosition != value)
                {
                    Model.TextPosition = value;
                    OnPropertyChanged(() => TextPosition);
                }
            }
        }

		public int MinUnitWidth
		{
			get
			{
				// Width of one encoder unit, used as the multiplier in GetLength.
				return 4;
			}
		}

		public virtual double GetLength()
		{
			BarCodeEncoder.Text = Text;
			// For example, an encoded length of 50 units gives 200.
			return BarCodeEncoder.GetLength() * MinUnitWidth;
		}

        public virtual bool IsValid
        {
            get
            {
                BarCodeEncoder.Text = Text;
                return BarCodeEncoder.IsValid();
            }
        }

		public Geometry Geometry
		{
			get
			{
				BarCodeEncoder.Text = Text;
				try
				{
					// Any exception while encoding yields null, so text the encoder rejects leaves
					// the bound geometry empty instead of throwing.
					return new BitMatrixToPathGeometryConverter().ToPathGeometry(BarCodeEncoder.Encode());
				}
				catch (Exception)
				{

				}

				return null;
			}
		}

        public ImageSource GetImageSource(double height)
        {
            // height is truncated to an int and becomes the size passed to SymbolsManager.
            return SymbolsManager.GetImageSource(Model, (int)height);
        }

        /// <summary>
        /// Caption font size, 6 by default; SymbolsManager.GetImageSource sets it from
        /// GetBarCodeFontSize when rendering.
        /// </summary>
        double _fontSize = 6;
        public double FontSize
        {
            get
            {
				return _fontSize;
            }
            set
            {
                if (_fontSize != value)
                {
                    _fontSize = value;
                    OnPropertyChanged(() => FontSize);
                }
            }
        }

        System.Windows.TextAlignment _textAlignment = System.Windows.TextAlignment.Justify;
        public System.Windows.TextAlignment TextAlignment
        {
            get
            {
                return _textAlignment;
            }
            set
            {
                if (_textAlignment != value)
                {
                    _textAlignment = value;
                    OnPropertyChanged(() => TextAlignment);
                }
            }
        }
    }
}
