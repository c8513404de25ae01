/*
 * Defines named integer codes 1 through 12, one per quote field: instrument, time, bid or last,
 * ask, percent, two previous rates, extreme rates with their times, and open rate.
 */
using BrameRo;

namespace BrameRo
{
  internal class Const
  {
	public const int C_INSTRUMENT = 1;
	public const int C_TIME       = 2;
	public const int C_BIDLAST    = 3;
	public const int C_ASK        = 4;
    public const int C_PERCENT    = 5;
	public const int C_PREVRATE1  = 6;
	public const int C_PREVRATE2  = 7;
	public const int C_MAXRATETIME= 8;
	public const int C_MINRATETIME= 9;
	public const int C_MAXRATE    = 10;
	public const int C_MINRATE    = 11;
	public const int C_OPENRATE = 12;
  }
}
