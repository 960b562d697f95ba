/*
 * Holds the amount due (Bcyf) and the amount paid now, which is typed as text and parsed into
 * Fkje. The paid amount is kept between 0 and Bcyf. Setting Bcyf resets the paid text to "0.00",
 * so Bcyf has to be set before any amount is typed.
 */
using BririRia.common;
using BririRia.common.model;
using BririRia.common.utils;
using System;

namespace BririRia.supply.model
{
    public class ModifyPayModel : NotifyPropertyChangedModel
    {
        private string _fkjeAsString;
        private decimal _bcyf;

        public decimal Fkje { get; private set; }

        public decimal Bcyf
        {
            get { return _bcyf; }
            set
            {
                _bcyf = value;
                FkjeAsString = "0.00";
                OnPropertyChanged("Bcyf");
            }
        }

        public string FkjeAsString
        {
            get
            {
                return _fkjeAsString;
            }
            set
            {
                value = InputCheck.MakeDoubleValue(value);
                decimal val = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    val = Convert.ToDecimal(value);
                    var mybcyf = _bcyf;
                    // e.g. Bcyf 80 with input "100" gives Fkje 80, and the box shows 80 rounded to
                    // 2 places; input "-5" passes this check but then drops to 0 and "0.00" below.
                    if (val > mybcyf)
                    {
                        val = mybcyf;
                        value = MathCalculateUtil.RoundAsStringWithDecimalExactly(val, 2);
                    }
                }
                if (val < 0)
                {
                    val = 0;
                    value = "0.00";
                }
                Fkje = val;
                _fkjeAsString = value;
                OnPropertyChanged("FkjeAsString");
            }
        }
    }
}
