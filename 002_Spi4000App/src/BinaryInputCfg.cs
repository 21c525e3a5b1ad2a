/*
 * Plain data holders: a binary input's mode, threshold and debounce time, plus an empty Config.
 */
namespace Spi4000App
{
	public class BinaryInputCfg
	{
		public string m_Mode;

		public double m_Threshold;

		public double m_DebounceMs;
	}
	public class Config
	{
	}
}
