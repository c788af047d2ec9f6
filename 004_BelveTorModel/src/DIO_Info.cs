/*
 * Groups the index of one digital IO with the values describing it (definition, pin, status and
 * cable color) exactly as given to the constructor, and exposes them read-only.
 */
using BelveTor.Model.Values;

namespace BelveTor.Model
{
    public class DIO_Info
    {
        #region Data

        private readonly int _ioNumber;
        private readonly DIO_DefinitionValue _DIO_Definition;
        private readonly Integer16Value _DIO_Pin;
        private readonly EnumerationValue _DIO_Status;
        private readonly EnumerationValue _DIO_CableColor;

        #endregion Data

        #region Constructor

        /// <summary>
        /// Stores the arguments as passed; none of them is checked for null.
        /// </summary>
        public DIO_Info(int ioNumber, DIO_DefinitionValue definition, Integer16Value pin, EnumerationValue status, EnumerationValue cableColor)
        {
            _ioNumber = ioNumber;
            _DIO_Definition = definition;
            _DIO_Pin = pin;
            _DIO_Status = status;
            _DIO_CableColor = cableColor;
        }

        #endregion Constructor

        #region Properties

        public int IONumber => _ioNumber;

        public DIO_DefinitionValue Definition => _DIO_Definition;

        public Integer16Value Pin => _DIO_Pin;

        public EnumerationValue Status => _DIO_Status;

        public EnumerationValue CableColor => _DIO_CableColor;

        #endregion Properties
    }
}
