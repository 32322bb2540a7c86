/*
 * Interface filter of the parameter list's spec combo: all rows, or only rows whose catalog entry
 * supports the given interface (ParameterRowVm.SupportMask bits 1, 2, 4, 8).
 */
namespace TalteVik.WinForms.ViewModels;

public enum ParameterSpecFilter
{
    All,
    UsbOnly,
    DigitalIoOnly,
    SpiOnly,
    EtherCatOnly
}
