namespace BrameRo.Indicators
{
    class CPriceOscillatorIndicator : CIndicator
    {
        public CPriceOscillatorIndicator(CGraphic oGraphic)
            : base("Price Oscillator", oGraphic, false)
        {
        }
    }
}
