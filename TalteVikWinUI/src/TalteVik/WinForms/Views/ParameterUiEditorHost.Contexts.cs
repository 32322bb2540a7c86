/*
 * The loading halves of three editor contexts (the FW000 hi/lo pair editor, the motor model
 * series/size editor and the power-of-two editor) and the decomposition of an additive composite
 * value into one option per field. Loads run under the host's _updating flag, so the controls'
 * change handlers do not turn them into edits; each context therefore fills its derived labels
 * itself.
 */
using System.Globalization;
using TalteVik.Domain.StaticValues;

namespace TalteVik.WinForms.Views;

internal sealed partial class ParameterUiEditorHost
{
    private sealed partial class PairEditorContext_Fw000
    {
        /// <summary>
        /// Shows the value and the two parameter words it is split into, using the same codec as
        /// the text box's own handler. Text that does not parse for the pair kind blanks the words.
        /// </summary>
        public void Load(string value)
        {
            var s = (value ?? "").Trim();
            _tb.Text = s;

            int hi, lo;
            switch (_def.Kind)
            {
                case ParameterEditorDefinitionCatalog_FW000.PairKind.Single_UShortPair:
                    if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                    {
                        ClearWords();
                        return;
                    }
                    ParameterEditorDefinitionCatalog_FW000.ParamCodec_Fw000.SplitSingleToParamUShortPair(f, out hi, out lo);
                    break;

                case ParameterEditorDefinitionCatalog_FW000.PairKind.Decimal10000:
                    if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int d))
                    {
                        ClearWords();
                        return;
                    }
                    if (d < 0) d = 0;
                    if (d > 99999999) d = 99999999;
                    ParameterEditorDefinitionCatalog_FW000.ParamCodec_Fw000.SplitDecimal10000(d, out hi, out lo);
                    break;

                case ParameterEditorDefinitionCatalog_FW000.PairKind.Int32Bits_Int16Pair:
                    if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int bits))
                    {
                        ClearWords();
                        return;
                    }
                    ParameterEditorDefinitionCatalog_FW000.ParamCodec_Fw000.SplitInt32BitsToParamInt16Pair(bits, in _fw, out hi, out lo);
                    break;

                case ParameterEditorDefinitionCatalog_FW000.PairKind.Int32_UShortPair:
                    if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                    {
                        ClearWords();
                        return;
                    }
                    ParameterEditorDefinitionCatalog_FW000.ParamCodec_Fw000.SplitInt32ToParamUShortPair(v, out hi, out lo);
                    break;

                default:
                    ClearWords();
                    return;
            }

            _hi.Text = hi.ToString(CultureInfo.InvariantCulture);
            _lo.Text = lo.ToString(CultureInfo.InvariantCulture);
        }

        private void ClearWords()
        {
            _hi.Text = "";
            _lo.Text = "";
        }
    }

    private sealed partial class MotorModelContext
    {
        /// <summary>
        /// The definition's no-data value selects the no-data series (-1); any other value selects
        /// the series and size whose map entry holds it. A value the map does not hold clears both
        /// combos.
        /// </summary>
        public void Load(string value)
        {
            if (!TryParseInt(value, out int raw))
            {
                SafeSetSelectedIndex(_series, -1);
                SafeSetSelectedIndex(_size, -1);
                return;
            }

            if (raw == _def.NoDataValue)
            {
                SelectByValue(_series, _seriesItems, -1);
                return;
            }

            foreach (var kv in _def.Map)
            {
                if (kv.Value != raw)
                    continue;

                SelectByValue(_series, _seriesItems, kv.Key.Series);
                SelectByValue(_size, _sizeItems, kv.Key.Size);
                return;
            }

            SafeSetSelectedIndex(_series, -1);
            SafeSetSelectedIndex(_size, -1);
        }
    }

    private sealed partial class Pow2Context
    {
        /// <summary>
        /// Selects the smallest bit count whose stored value equals the raw value; a value that is
        /// no such power takes the bit count that reaches it, clamped to the editor's range. The
        /// pulse label shows the value of the selected bit count.
        /// </summary>
        public void Load(string value)
        {
            _ = TryParseInt(value, out int raw);

            int bit = _def.MinBit;
            bool exact = false;
            for (int b = _def.MinBit; b <= _def.MaxBit; b++)
            {
                if (ComputePow2EditorValue(_def, b) == raw)
                {
                    bit = b;
                    exact = true;
                    break;
                }
            }

            if (!exact)
            {
                while (bit < _def.MaxBit && ComputePow2EditorValue(_def, bit) < raw)
                    bit++;
            }

            if (bit < _nud.Minimum) bit = (int)_nud.Minimum;
            if (bit > _nud.Maximum) bit = (int)_nud.Maximum;

            _nud.Value = bit;
            _lbl.Text = string.Format(CultureInfo.InvariantCulture, _pulseFmt, ComputePow2EditorValue(_def, bit));
        }
    }

    private sealed partial class AdditiveContext
    {
        /// <summary>
        /// Finds one option value per field, in field order, whose sum is the raw value; earlier
        /// options win when several combinations match. Null when no combination adds up.
        /// </summary>
        private int[]? FindExactCombination(int raw)
        {
            var picked = new int[_fields.Count];
            return Search(0, raw) ? picked : null;

            bool Search(int fieldIndex, long remaining)
            {
                if (fieldIndex == _fields.Count)
                    return remaining == 0;

                foreach (var opt in _fields[fieldIndex].opts)
                {
                    picked[fieldIndex] = opt.Value;
                    if (Search(fieldIndex + 1, remaining - opt.Value))
                        return true;
                }

                return false;
            }
        }
    }
}
