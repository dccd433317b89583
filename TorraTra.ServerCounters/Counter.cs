/*
 * Represents performance counters whose values are read from fixed byte offsets inside native
 * snapshot structures and turned into raw, per-second, scaled and formatted readings, and provides
 * a list that finds counters by name. The main Counter constructor resolves a field name to a byte
 * offset in the structure chosen by the counter family; the name may carry an element index such
 * as "name[2]". On each refresh the unsafe SetValue reads the field at that offset through
 * GetValue, computes the rate from the previous reading and the refresh interval in milliseconds,
 * applies the configured divisors and then auto-scales. The Formatted* properties render those
 * stored numbers through ValToString according to DisplayFormat, while Clear and Reset restart the
 * rate and accumulated baselines.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using TorraTra.ServerMonitor;
using static TorraTra.ServerCounters.ServerCounters;

namespace TorraTra.ServerCounters
{
	/// <summary>
	/// Readings change through the SetValue overloads and Clear. Offset, field type and length are
	/// fixed at construction, while divisors, maxima, auto-scale mode and format can still be
	/// changed afterwards through their setters.
	/// </summary>
	public class Counter
	{
		private string			m_Name;
		private string			m_ShortDesc;
		private string			m_LongDesc;
		private string			m_UnitMeas;
		private FORMAT			m_DisplayFormat;
		/// <summary>
		/// Latest raw reading; the per-second value, the scaled values and their Ex copies are all
		/// derived from it during SetValue.
		/// </summary>
		internal double			m_Value;
		/// <summary>
		/// Scaled value after auto-scaling; m_ScaledValueEx keeps the same quotient before any
		/// multiplier step is applied.
		/// </summary>
		internal double			m_ScaledValue;
		internal double			m_ValuePerSecond;
		internal double			m_ScaledValuePerSecond;
		/// <summary>
		/// Auto-scale step size; while it is 0, auto-scaling of the value is skipped, and the
		/// setter ignores non-positive values.
		/// </summary>
		private double			m_maxValue;
		private double			m_maxValuePerSecond;
		private	long			m_Divisor;
		private	long			m_DivisorPerSecond;
		/// <summary>
		/// Number of auto-scale steps currently applied; it only grows inside SetValue and drops
		/// back to 0 when m_ResetDelay has run out.
		/// </summary>
		private	int				m_Multiplier;
		private	int				m_MultiplierPerSecond;
		/// <summary>
		/// Number of consecutive low refreshes a multiplier is kept before being recomputed; the
		/// setter also copies it into both countdowns.
		/// </summary>
		private	int				m_AutoScaleResetDelay;
		internal double			m_FunctionTotalElapsedTime;
		private AUTOSCALE_MODE	m_AutoScaleMode = AUTOSCALE_MODE.MULTIPLY;
		private	COUNTERS_TYPE		m_Family;
		private	COUNTER_CATEGORY	m_Category;
		/// <summary>
		/// When false, the unsafe SetValue does not recompute the rate and zeroes its scaled forms,
		/// and the formatted per-second properties return an empty string.
		/// </summary>
		private	bool			m_isPerSecondValid = true;
		private	bool			m_inPerfMon;
		/// <summary>
		/// Allows a negative rate; when false, a falling reading yields a rate of 0.
		/// </summary>
		private	bool			m_mayDecrease;
		private object			m_Tag;
		private SYSCFG_IDX		m_arrayIndex;
		private long			m_bitMask;
		private double			m_PreviousValue;
		/// <summary>
		/// Baseline captured by Reset; the accumulated properties report growth since then.
		/// </summary>
		private double			m_ResetValue;
		private double			m_ScaledValueEx;
		private double			m_ScaledValuePerSecondEx;
		private System.Type		m_BasicTypeOfCounter;
		/// <summary>
		/// Text read for byte-typed counters, returned unchanged by FormattedValue.
		/// </summary>
		private string			m_StringValue;
		/// <summary>
		/// Byte offset of this field from the start of the snapshot buffer passed to the unsafe
		/// SetValue.
		/// </summary>
		private int				m_Offset;
		/// <summary>
		/// For byte counters, the most characters read as text; 0 reads a single byte as a number.
		/// </summary>
		private int				m_Length;
		/// <summary>
		/// Countdowns for the value and per-second multipliers: each drops by one per refresh while
		/// the scaled result looks small for its multiplier, and is restored otherwise.
		/// </summary>
		private int				m_ResetDelay;
		private int				m_ScaledResetDelay;


		public string Name
		{
			get { return m_Name; }
		}

		public string ShortDesc
		{
			get { return m_ShortDesc; }
			set { m_ShortDesc = value; }
		}

		public string LongDesc
		{
			get { return m_LongDesc; }
			set { m_LongDesc = value; }
		}

		public string UnitMeas
		{
			get { return m_UnitMeas; }
			set { m_UnitMeas = value; }
		}

		public double AccumulatedValue
		{
			// Example: calling Reset at a value of 150 and later reading 400 gives 250; before any
			// Reset the baseline is 0, so this equals Value.
			get { return (m_Value - m_ResetValue); }
		}

		public string AccumulatedFormattedValue
		{
			get { return ValToString(m_Value - m_ResetValue); }
		}

		public string FormattedValue
		{
			get 
			{
				// Byte-typed counters keep their original text, so strings show as read instead of
				// going through DisplayFormat.
				if (m_BasicTypeOfCounter == typeof(byte))
				{
					return m_StringValue;
				}
				else
				{
					return ValToString(m_Value); 
				}
			}
		}

		public string FormattedScaledValue
		{
			get 
			{ 
				// A zero or negative Divisor turns the scaled display off entirely.
				if (m_Divisor > 0)
				{
					double val;
					// ADD and MULTIPLY report the divided value before auto-scaling, leaving
					// Multiplier and MaxValue to describe the step; every other mode reports the
					// auto-scaled value.
					if (m_AutoScaleMode == AUTOSCALE_MODE.ADD || m_AutoScaleMode == AUTOSCALE_MODE.MULTIPLY)
					{
						val = m_ScaledValueEx;
					}
					else
					{
						val = m_ScaledValue;
					}
					return ValToString(val);
				}
				else
				{
					return "";
				}
			}
		}

		public string FormattedValuePerSecond
		{
			get 
			{
				if (m_isPerSecondValid)
				{
					return ValToString(m_ValuePerSecond); 
				}
				else
				{
					return "";
				}
			}
		}

		public string FormattedScaledValuePerSecond
		{
			get 
			{ 
				// Only IsPerSecondValid gates this text; a DivisorPerSecond of 0 still shows a
				// formatted 0.
				if (m_isPerSecondValid)
				{
					double val;
					if (m_AutoScaleMode == AUTOSCALE_MODE.ADD || m_AutoScaleMode == AUTOSCALE_MODE.MULTIPLY)
					{
						val = m_ScaledValuePerSecondEx;
					}
					else
					{
						val = m_ScaledValuePerSecond;
					}
					return ValToString(val);
				}
				else
				{
					return "";
				}
			}
		}

		public FORMAT DisplayFormat
		{
			get { return m_DisplayFormat; }
			set { m_DisplayFormat = value; }
		}

		public double Value
		{
			get { return m_Value; }
		}

	    public double ScaledValue
	    {
			get 
			{ 
				// Same mode rule as FormattedScaledValue.
				if (m_AutoScaleMode == AUTOSCALE_MODE.ADD || m_AutoScaleMode == AUTOSCALE_MODE.MULTIPLY)
				{
					return m_ScaledValueEx;
				}
				else
				{
					return m_ScaledValue; 
				}
			}
	    }

		public double ValuePerSecond
		{
			get { return m_ValuePerSecond; }
		}

		public double ScaledValuePerSecond
		{
			get 
			{ 
				if (m_AutoScaleMode == AUTOSCALE_MODE.ADD || m_AutoScaleMode == AUTOSCALE_MODE.MULTIPLY)
				{
					return m_ScaledValuePerSecondEx;
				}
				else
				{
					return m_ScaledValuePerSecond; 
				}
			}
		}

		public double MaxValue
		{
			get 
			{
				// Upper limit of the current scale range. In ADD modes it is max times (multiplier
				// + 1), so max 100 with multiplier 3 gives 400. Otherwise it is max raised to the
				// power multiplier + 1, so max 1000 with multiplier 2 gives 1,000,000,000.
				if (m_AutoScaleMode == AUTOSCALE_MODE.ADD || m_AutoScaleMode == AUTOSCALE_MODE.ADD_RETURN_SCALED)
					return m_maxValue + (m_maxValue * m_Multiplier);

				return Math.Pow(m_maxValue, m_Multiplier + 1); 
			}
			
			set 
			{ 
				// Zero or negative values are ignored, so a maximum once set positive cannot be
				// set back to 0 here.
				if (value > 0)
				{
					m_maxValue = value;
				}
			}
		}

		public double MaxValuePerSecond
		{
			get 
			{
				// Same range rule as MaxValue, using the per-second maximum and multiplier.
				if (m_AutoScaleMode == AUTOSCALE_MODE.ADD || m_AutoScaleMode == AUTOSCALE_MODE.ADD_RETURN_SCALED)
					return m_maxValuePerSecond + (m_maxValuePerSecond * m_MultiplierPerSecond);

				return Math.Pow(m_maxValuePerSecond , m_MultiplierPerSecond + 1); 
			}

			set 
			{ 
				if (value > 0)
				{
					m_maxValuePerSecond = value;
				}
			}
		}

		public AUTOSCALE_MODE AutoScaleMode
		{
			get { return m_AutoScaleMode; }
			set { m_AutoScaleMode = value; }
		}

		public long Divisor
		{
			get { return m_Divisor; }
			set { m_Divisor = value; }
		}

		public long DivisorPerSecond
		{
			get { return m_DivisorPerSecond; }
			set { m_DivisorPerSecond = value; }
		}

		public int Multiplier
		{
			get { return m_Multiplier; }
		}

		public int MultiplierPerSecond
		{
			get { return m_MultiplierPerSecond; }
		}

		public int AutoScaleResetDelay
		{
			set
			{
				// Negative values are ignored; a valid value also restarts both countdowns at the
				// new delay.
				if (value >= 0)
				{
					m_ScaledResetDelay = m_ResetDelay = m_AutoScaleResetDelay = value;
				}
			}
		}
		
		public double FunctionTotalElapsedTime
		{
			get { return m_FunctionTotalElapsedTime; }
		}

		public COUNTERS_TYPE Family
		{
			get { return m_Family; }
			set { m_Family = value; }
		}

		public COUNTER_CATEGORY Category
		{
			get { return m_Category; }
		}


		public bool IsPerSecondValid
		{
			get { return m_isPerSecondValid; }
			set { m_isPerSecondValid = value; }
		}

		public bool InPerfMon
		{
			get { return m_inPerfMon; }
			set { m_inPerfMon = value; }
		}

		public bool MayDecrease
		{
			get { return m_mayDecrease; }
			set { m_mayDecrease = value; }
		}

		public object Tag
		{
			get { return m_Tag; }
			set { m_Tag = value; }
		}

		public SYSCFG_IDX ArrayIndex
		{
			get
			{
				return m_arrayIndex;
			}
		}

		public long BitMask
		{
			get
			{
				return m_bitMask;
			}
		}

//-----------------------------------------------------------------------------
		public Counter(COUNTERS_TYPE	CounterFamily,
					   COUNTER_CATEGORY CounterCategory,
					   string			Name,
					   System.Type		Type,
					   int				LengthOrScale,
					   FORMAT			Format,
					   bool				IsPerSecondValid,
					   bool				InPerfMon,
					   bool				MayDecrease)
			: this( CounterFamily, 
					 CounterCategory, 
					 Name, Type, 
					 LengthOrScale, 
					 Format, 
					 IsPerSecondValid, 
					 InPerfMon, 
					 MayDecrease, 
					 SYSCFG_IDX.cfgFILES, 
					 0 )
		{
		}

//-----------------------------------------------------------------------------
		public Counter(COUNTERS_TYPE	CounterFamily,
					   COUNTER_CATEGORY CounterCategory,
					   string			Name,
					   System.Type		Type,
					   int				LengthOrScale,
					   FORMAT			Format,
					   bool				IsPerSecondValid,
					   bool				InPerfMon,
					   bool				MayDecrease,
					   SYSCFG_IDX		arrayIndex	)
			: this( CounterFamily, 
					 CounterCategory, 
					 Name, 
					 Type, 
					 LengthOrScale, 
					 Format, 
					 IsPerSecondValid, 
					 InPerfMon, 
					 MayDecrease, 
					 arrayIndex, 
					 0 )
		{
		}

//-----------------------------------------------------------------------------
		public Counter(COUNTERS_TYPE	CounterFamily,
			COUNTER_CATEGORY CounterCategory,
			string			Name,
			System.Type		Type,
			int				LengthOrScale,
			FORMAT			Format,
			bool				IsPerSecondValid,
			bool				InPerfMon,
			bool				MayDecrease,
			SYSCFG_IDX		arrayIndex,
			long			bitMask	)
		{
			// The two shorter constructors chain here, passing cfgFILES as the array index and 0
			// as the bit mask when none is given.
			m_Family		= CounterFamily;
			m_Category		= CounterCategory;
			m_Name			= Name;
			m_BasicTypeOfCounter = Type;
			m_ShortDesc		= m_LongDesc = "";
			m_DisplayFormat = FORMAT.INTDEC;
			// The length is stored before LengthOrScale is defaulted below, so a 0 here still
			// reaches GetValue as single-byte numeric reading.
			m_Length		= LengthOrScale;
			m_DisplayFormat = Format;
			m_arrayIndex	= arrayIndex;
			m_bitMask		= bitMask;

			// Get the offset of this field from the beginning of the
			// GFMS, SystemSnapshotInfo or GUMS structures
			int left = Name.IndexOf('[');
			int arrayOffset = 0;
			// Example: "Counts[3]" on a 4-byte type looks up field "Counts" and adds 3 * 4 = 12
			// bytes. m_Name keeps the full text with brackets, and that full text is what
			// IndexedList compares.
			if (left != -1)
			{
				Name = m_Name.Substring(0,left);
				int right = m_Name.IndexOf(']');

				string arrayIndex_str = m_Name.Substring(left+1, right-left-1);
				// Index text that is not an integer, such as an empty "[]", leaves the element
				// offset at 0.
				try
				{
					arrayOffset = Convert.ToInt32(arrayIndex_str);
				}
				catch
				{
				}
				// Marshal.SizeOf gives the unmanaged size of the element type, turning the index
				// into bytes.
				int structSize = Marshal.SizeOf(m_BasicTypeOfCounter);
				arrayOffset *= structSize;
			}
			try
			{
				// The family selects which structure layout the name is resolved against; any
				// other family leaves the offset at 0.
				if (CounterFamily == COUNTERS_TYPE.SYSTEM_SNAPSHOT)
				{
					IntPtr ip = Marshal.OffsetOf(typeof(SystemSnapshotInfo), Name);
					m_Offset = ip.ToInt32() + arrayOffset;
				}
				else if (CounterFamily == COUNTERS_TYPE.USER_SNAPSHOT)
				{
					IntPtr ip = Marshal.OffsetOf(typeof(GUMS), Name);
					m_Offset = ip.ToInt32() + arrayOffset;
				}
				else if (CounterFamily == COUNTERS_TYPE.FILE_SNAPSHOT)
				{
					IntPtr ip = Marshal.OffsetOf(typeof(GFMS), Name);
					m_Offset = ip.ToInt32() + arrayOffset;
				}
				else if (CounterFamily == COUNTERS_TYPE.SQLS_SNAPSHOT)
				{
					IntPtr ip = Marshal.OffsetOf(typeof(SQLS), Name);
					m_Offset = ip.ToInt32() + arrayOffset;
				}
			}
			catch
			{
					// Marshal.OffsetOf throws when the structure has no field of that name; the
					// message carries the name without its index.
					throw new Exception("ServerCounters - Unknown Counter Name ( " + Name + " )" );
			}
			// Example: LengthOrScale 0 gives Divisor 1000 and DivisorPerSecond 1, and 5000 gives
			// 5000 and 5. Any value from 1 to 999 makes DivisorPerSecond 0 by integer division, so
			// the scaled per-second value stays 0.
			if (LengthOrScale == 0)
					LengthOrScale = 1000; // The miliseconds a second contains.
			m_Divisor = LengthOrScale;
			m_DivisorPerSecond = LengthOrScale / 1000;
			// Going through the property sets all three delay fields at once.
			AutoScaleResetDelay = 10;
			m_Multiplier = m_MultiplierPerSecond = 0;
			m_isPerSecondValid = IsPerSecondValid;
			m_inPerfMon = InPerfMon;
			m_mayDecrease = MayDecrease;
		}

		//-----------------------------------------------------------------------------
		public Counter(string Name)
		{
			// Creates a counter tied to no structure field: its offset stays 0, its type is Int32,
			// and both divisors are 1000. In the main constructor the per-second divisor is
			// instead the scale divided by 1000.
			m_Name			= Name;
			m_BasicTypeOfCounter = System.Type.GetType("System.Int32");
			m_ShortDesc		= m_LongDesc = "";
			m_DisplayFormat = FORMAT.INTDEC;
			m_Divisor = 1000;
			m_DivisorPerSecond = 1000;
			AutoScaleResetDelay = 10;
			m_Multiplier = m_MultiplierPerSecond = 0;
		}

		//-----------------------------------------------------------------------------
		public void Clear()
		{
			// Also re-arms firstPass, so the next reading serves as its own previous value and
			// gives a rate of 0. The Reset baseline, the multipliers and the countdowns are left
			// as they are.
			m_ScaledValuePerSecondEx = m_ScaledValueEx = m_ScaledValuePerSecond = m_ScaledValue = m_ValuePerSecond = m_Value = 0.0;
			m_PreviousValue = 0.0;
			firstPass = true;
		}

		//-----------------------------------------------------------------------------
		public void Reset()
		{
			// Moves only the baseline used by the accumulated properties; Value and the rates are
			// unaffected.
			m_ResetValue = m_Value;
		}

		//-----------------------------------------------------------------------------
		internal string SetValue(int counterVal, bool highLow, long scthrtimbas, double refreshInterval)
		{
			// Takes a value the caller has already extracted, passing it through ctmon.RevInt32
			// when highLow is set. Updates only the raw value and the rate, not the scaled values,
			// and computes the rate whatever IsPerSecondValid says.
			string ret = "";

			m_PreviousValue = m_Value;

			if (highLow)
			{
				m_Value = ctmon.RevInt32(counterVal);
			}
			else
				m_Value = counterVal;

			// The first reading has no earlier sample, so it becomes its own previous value and
			// the rate comes out 0.
			if (firstPass)
			{
				m_PreviousValue = m_Value;
				firstPass = false;
			}

			// refreshInterval is in milliseconds. Example: a reading going from 1000 to 1500 over
			// 500 ms gives 500 / 0.5 = 1000 per second.
			m_ValuePerSecond = (m_Value - m_PreviousValue) / (refreshInterval / 1000.0);
			if (m_ValuePerSecond < 0.0 && !m_mayDecrease)
			{
				m_ValuePerSecond = 0.0;
			}
			m_PreviousValue = m_Value;

			return ret;
		}

		//-----------------------------------------------------------------------------
		internal string SetValue(uint counterVal, bool highLow, long scthrtimbas, double refreshInterval)
		{
			// Same steps as the Int32 overload, using ctmon.RevUInt32 for highLow; the value
			// reaches the double without a sign.
			string ret = "";

			m_PreviousValue = m_Value;

			if (highLow)
			{
				m_Value = ctmon.RevUInt32(counterVal);
			}
			else
				m_Value = counterVal;

			if (firstPass)
			{
				m_PreviousValue = m_Value;
				firstPass = false;
			}

			m_ValuePerSecond = (m_Value - m_PreviousValue) / (refreshInterval / 1000.0);
			if (m_ValuePerSecond < 0.0 && !m_mayDecrease)
			{
				m_ValuePerSecond = 0.0;
			}
			m_PreviousValue = m_Value;

			return ret;
		}

		unsafe internal string SetValue(byte* pSrc, bool highLow, long scthrtimbas, double refreshInterval)
		{
			// Main refresh path. It reads the field at m_Offset of the snapshot buffer, then
			// updates the raw value, the rate, the scaled values and the auto-scale multipliers in
			// that order, each step using the previous step's result.
			string ret = "";

			m_PreviousValue = m_Value;
			// pSrc must cover the structure layout resolved at construction; GetValue reads the
			// field type's size, or up to m_Length bytes for text.
			ret = GetValue(pSrc + m_Offset, m_BasicTypeOfCounter, m_Length, highLow, m_DisplayFormat.ToString());
			// Byte counters stop after storing their text, and a number when the text parses; they
			// get no rate, no scaling and no firstPass update. Empty text leaves Value as it was.
			if (m_BasicTypeOfCounter == typeof(byte) )
			{
				m_StringValue = ret;
				if (ret.Length > 0)
				{
					try
					{
						m_Value = Convert.ToDouble(ret);
					}
					catch
					{
						m_Value = 0;
					}
				}
			}
			else
			if (ret != "")
			{
				// An empty result, from a type GetValue does not handle, leaves every value from
				// the previous refresh in place.
				try
				{
					// For an IP address with highLow set, the text from GetValue is turned back
					// into a 32-bit pattern and passed through ctmon.RevInt32 a second time before
					// being stored.
					if (highLow && m_DisplayFormat == FORMAT.IP_ADDRESS)
					{
						uint ipAddress = (uint) ctmon.RevInt32((int) Convert.ToUInt32(ret));
						ret = ipAddress.ToString();
					}
					m_Value = Convert.ToDouble(ret);

					if (firstPass)
					{
						m_PreviousValue = m_Value;
						firstPass = false;
					}

					// With IsPerSecondValid false the rate is not recomputed, so the check below
					// clamps whatever rate an earlier refresh left.
					if (m_isPerSecondValid)
					{
						m_ValuePerSecond = (m_Value - m_PreviousValue) / (refreshInterval / 1000.0);
					}
					if (m_ValuePerSecond < 0.0 && !m_mayDecrease)
					{
						m_ValuePerSecond = 0.0;
					}
					m_PreviousValue = m_Value;

					// Example: a reading of 2,500,000 with Divisor 1000 sets both scaled copies to
					// 2500, before auto-scaling adjusts m_ScaledValue.
					if ( m_Divisor > 0 )
					{
						m_ScaledValue = m_ScaledValueEx = (m_Value / m_Divisor);
					}
					else
					{
						m_ScaledValue = m_ScaledValueEx = 0;
					}

					if (m_isPerSecondValid && m_DivisorPerSecond > 0 )
					{
						m_ScaledValuePerSecond = m_ScaledValuePerSecondEx = m_ValuePerSecond / m_DivisorPerSecond; 										
					}
					else
					{
						m_ScaledValuePerSecond = m_ScaledValuePerSecondEx = 0;
					}

					// Auto-scaling needs a positive maximum; NO_SCALE, or a maximum never set,
					// leaves m_ScaledValue equal to m_ScaledValueEx.
					if ( m_AutoScaleMode != AUTOSCALE_MODE.NO_SCALE && m_maxValue > 0.0 )
					{
						// A countdown that reached 0 on an earlier refresh drops the multiplier so
						// it is recomputed from scratch, so a multiplier outlives a fall in value
						// by AutoScaleResetDelay consecutive low refreshes.
						if ( m_ResetDelay <= 0 )
						{
							m_Multiplier = 0;
							m_ResetDelay = m_AutoScaleResetDelay;
						}

						// ADD modes subtract whole multiples of the maximum. Example: max 100 and
						// a scaled input of 350 step the multiplier from 0 to 3, leaving 50.
						if (   m_AutoScaleMode == AUTOSCALE_MODE.ADD
							|| m_AutoScaleMode == AUTOSCALE_MODE.ADD_RETURN_SCALED)
						{
							if (m_Multiplier > 0)
							{
								m_ScaledValue = m_ScaledValueEx - (m_maxValue * m_Multiplier);
							}
							else
							{
								m_ScaledValue = m_ScaledValueEx;
							}

							while (m_ScaledValue > m_maxValue)
							{
								m_Multiplier++;
								m_ScaledValue = m_ScaledValueEx - (m_maxValue * m_Multiplier);
							}

							// The countdown runs while m_ScaledValue * max * (multiplier - 1) is
							// below max, and restarts otherwise; with multiplier 1 the product is
							// 0, so it always counts down.
							if (m_Multiplier > 0)
							{
								if ((m_ScaledValue * m_maxValue * (m_Multiplier - 1)) < m_maxValue)
								{
									m_ResetDelay--;
								}
								else
								{
									m_ResetDelay = m_AutoScaleResetDelay;
								}
							}
						}
						else
						if (   m_AutoScaleMode == AUTOSCALE_MODE.MULTIPLY
							|| m_AutoScaleMode == AUTOSCALE_MODE.MULTIPLY_RETURN_SCALED)
						{
							// Starts from the multiplier kept from earlier refreshes, so the loop
							// below can only raise it.
							if (m_Multiplier > 0)
							{
								m_ScaledValue = m_ScaledValueEx / Math.Pow( m_maxValue, m_Multiplier);
							}
							else
							{
								m_ScaledValue = m_ScaledValueEx;
							}

							// In MULTIPLY mode each step divides by the maximum again. Example:
							// with max 1000 and a value of 2,500,000, the multiplier becomes 2 and
							// the shown value 2.5. A maximum of 1 or less cannot bring it down.
							while (m_ScaledValue > m_maxValue && m_maxValue > 1)
							{
								m_Multiplier++;
								m_ScaledValue /= m_maxValue;
							}

							// The countdown runs while the result is below max to the power
							// multiplier - 1, which for multiplier 1 means below 1. Example: max
							// 1000, multiplier 2 and a result of 2.5 count down, since 2.5 is
							// below 1000.
							if (m_Multiplier > 0)
							{
								if (m_ScaledValue < Math.Pow( m_maxValue, (m_Multiplier - 1)))
								{
									m_ResetDelay--;
								}
								else
								{
									m_ResetDelay = m_AutoScaleResetDelay;
								}
							}
						}
					}

					// The per-second value goes through the same steps with its own maximum,
					// multiplier and countdown, so the two can sit on different scales.
					if ( m_AutoScaleMode != AUTOSCALE_MODE.NO_SCALE && m_maxValuePerSecond > 0.0 )
					{
						if ( m_ScaledResetDelay <= 0 )
						{
							m_MultiplierPerSecond = 0;
							m_ScaledResetDelay = m_AutoScaleResetDelay;
						}

						if (   m_AutoScaleMode == AUTOSCALE_MODE.ADD
							|| m_AutoScaleMode == AUTOSCALE_MODE.ADD_RETURN_SCALED)
						{
							if (m_MultiplierPerSecond > 0)
							{
								m_ScaledValuePerSecond = m_ScaledValuePerSecondEx - (m_maxValuePerSecond * m_MultiplierPerSecond);
							}
							else
							{
								m_ScaledValuePerSecond = m_ScaledValuePerSecondEx;
							}

							while (m_ScaledValuePerSecond > m_maxValuePerSecond)
							{
								m_MultiplierPerSecond++;
								m_ScaledValuePerSecond = m_ScaledValuePerSecondEx - (m_maxValuePerSecond * m_MultiplierPerSecond);
							}

							if (m_MultiplierPerSecond > 0)
							{
								if ((m_ScaledValuePerSecond * m_maxValuePerSecond * (m_MultiplierPerSecond - 1)) < m_maxValuePerSecond)
								{
									m_ScaledResetDelay--;
								}
								else
								{
									m_ScaledResetDelay = m_AutoScaleResetDelay;
								}
							}
						}
						else
						if (   m_AutoScaleMode == AUTOSCALE_MODE.MULTIPLY
							|| m_AutoScaleMode == AUTOSCALE_MODE.MULTIPLY_RETURN_SCALED)
						{
							if (m_MultiplierPerSecond > 0)
							{
								m_ScaledValuePerSecond = m_ScaledValuePerSecondEx / Math.Pow( m_maxValuePerSecond, m_MultiplierPerSecond);
							}
							else
							{
								m_ScaledValuePerSecond = m_ScaledValuePerSecondEx;
							}

							while (m_ScaledValuePerSecond > m_maxValuePerSecond && m_maxValuePerSecond > 1)
							{
								++m_MultiplierPerSecond;
								m_ScaledValuePerSecond /= m_maxValuePerSecond;
							}

							if (m_MultiplierPerSecond > 0)
							{
								if (m_ScaledValuePerSecond < Math.Pow( m_maxValuePerSecond, (m_MultiplierPerSecond - 1)))
								{
									m_ScaledResetDelay--;
								}
								else
								{
									m_ScaledResetDelay = m_AutoScaleResetDelay;
								}
							}
						}
					}
				} catch( System.Exception )
				{
					// A conversion failure zeroes only Value; the rate and scaled fields keep
					// whatever the failing refresh had already written.
					m_Value = 0;
				}
			}
			// Returns the text read; for an IP address with highLow set, it is the re-converted
			// number instead.
			return ret;
		}
		/// <summary>
		/// Set again by Clear, and cleared by the first numeric reading so that reading yields a
		/// rate of 0.
		/// </summary>
		private bool firstPass = true;

		//-----------------------------------------------------------------------------
		unsafe static internal string GetValue(byte* pSrc, System.Type CounterType, int Length, bool highLow, string displayFormat)
		{
			// Turns the raw bytes at pSrc into text according to the field type, passing them
			// through ctmon first when highLow is set; SetValue then parses this text back into a
			// number. Static, so it reads no counter state.
			string ret = "";
			System.Text.StringBuilder sb;

			// IPv6 fields skip the type switch; ctmon.Inet_ntop writes their text form into a
			// builder with initial capacity 64.
			if (displayFormat.Equals("IP6_ADDRESS"))
			{
				sb = new System.Text.StringBuilder( 64 );
				ctmon.Inet_ntop( 23, pSrc, sb );
				return sb.ToString();
			}

			// Matches on the full type name; any type not listed, such as System.UInt16 or
			// System.Double, yields an empty string.
			switch(CounterType.ToString())
			{
				case "System.Byte": 
					if (Length == 0)
					{
						// For now we'll assume that a byte followed by Length 0 means
						// we want to convert the byte to a string. This is overloading
						// the use of Length but aligns it with the other types.
						ret = (*pSrc).ToString();
					}
					else  // Convert the bytes to characters
						for (int i = 0; i < Length; i ++)
					{
						// Text stops at the first zero byte or after Length bytes, whichever comes
						// first; each byte becomes the character with that code.
						if (*pSrc == 0)
							break;
						ret += Convert.ToChar(*pSrc).ToString();
						pSrc++;
					}
					break;
				case "System.Int16":
					short me16 = *(short*) pSrc;
					if (highLow)
					{
						me16 = ctmon.RevInt16(me16);
					}
					ret = me16.ToString();
					break;
				case "System.Int32":
					int me32 = *(int*) pSrc;
					if (highLow)
					{
						me32 = ctmon.RevInt32(me32);
					}
					ret = me32.ToString();
					break;
				case "System.UInt32":
					// Unsigned types are read through a signed pointer and cast, which keeps the
					// bit pattern, so the signed ctmon conversion serves both.
					uint ume32 = (uint) *(int*) pSrc;
					if (highLow)
					{
						ume32 = (uint) ctmon.RevInt32((int) ume32);
					}
					ret = ume32.ToString();
					break;
				case "System.Int64":
					long me64 = *(long*) pSrc;
					if (highLow)
					{
						me64 = ctmon.RevInt64(me64);
					}
					ret = me64.ToString();
					break;
				case "System.UInt64":
					ulong ume64 = (ulong) *(long*) pSrc;
					if (highLow)
					{
						ume64 = (ulong) ctmon.RevInt64((long) ume64);
					}
					ret = ume64.ToString();
					break;
				default:
					break;
			}
			return ret;
		}

		//-----------------------------------------------------------------------------
		private string ValToString(double val)
		{
			// Exceptions from any conversion, such as a value too large for Int32 or Int64,
			// produce "Invalid Value"; a format without a case here falls through to "Invalid
			// DisplayFormat".
			try
			{
				switch (m_DisplayFormat)
				{
					case FORMAT.CHAR :
					{
						return Convert.ToString(Convert.ToChar(Convert.ToInt32(val)));
					}
					case FORMAT.INTDEC:
					{
						// N0 rounds to a whole number with the current culture's group separator;
						// in English cultures, 1234567.4 becomes 1,234,567.
						return val.ToString("N0");
					}
					case FORMAT.INTHEX:
					{
						// Convert.ToInt64 rounds to the nearest integer; for example, 255 gives
						// 0xff.
						long temp = Convert.ToInt64(val);
						return "0x" + temp.ToString("x");
					}
					case FORMAT.INTHEX_NO_PREFIX:
					{
						long temp = Convert.ToInt64(val);
						return temp.ToString("x");
					}
					case FORMAT.DATE:
					{
						// The cast truncates toward zero and needs the value to fit in Int32.
						return ctmon.DateFromTicks((int) val).Trim();
					}
					case FORMAT.ELAP_TIME_DAY:
					case FORMAT.ELAP_TIME_SEC:
					case FORMAT.ELAP_TIME_MSEC:
					{
						// The long cast drops any fraction before the split into days, hours and
						// minutes.
						return Convert2hms((long) val, m_DisplayFormat);
					}
					case FORMAT.IP_ADDRESS:
					{
						// A zero address gets a labelled text instead of a bare 0.0.0.0.
						string stip = (new IPAddress((long) val)).ToString();
						if (stip.Equals("0.0.0.0"))
							return "Internal ( IP = 0.0.0.0 )";
						return stip;
					}
					case FORMAT.IP6_ADDRESS:
					{
						return val.ToString();
					}
					case FORMAT.VERSION_ID:
					{
						// Convert.ToInt32 throws above Int32.MaxValue, giving "Invalid Value". A
						// field read as Int32 with its top bit set arrives negative, and the uint
						// cast restores the bits the thresholds test. Example: 0xA1002003 passes
						// only the lowest threshold and prints V1.2.3. Values at or below that
						// threshold give an empty string.
						uint ver = (uint) Convert.ToInt32(val);
						if (ver > 0xc0000000)
						{
							return "V" + ((ver >> 25 & 0x1f) + 10).ToString("d")
								+"." + ((ver >> 20) & 0x1f).ToString("d")
								+"." + ((ver      ) & 0xfffff).ToString("d");
						}
						if (ver > 0xa9000000)
						{
							return "V" + ((ver >> 24) - 160).ToString("x")
								+"." + ((ver >> 20) & 0xf).ToString("x")
								+"." + ((ver      ) & 0xfffff).ToString("x");
						}
						if (ver > 0xA0000000)
						{
							return "V" + ((ver >> 24) - 160).ToString("x")
							+"." + ((ver >> 12) & 0xfff).ToString("x")
							+"." + ((ver      ) & 0xfff).ToString("x");
						}
						return "";
					}
					case FORMAT.VERSION_ID2:
					{
						uint ver = (uint) Convert.ToInt32(val);
						// Example: 1000 splits into mini 1000 & 127 = 104 and build 1000 >> 7 = 7.
						uint mini = ver & 127;
						uint build = ver >> 7;
						return "Mini = " + mini + " - Build = " + build;
					}
					case FORMAT.PORT_ID:
					{
						// The value is written as upper-case hexadecimal with a 0x prefix and an L
						// suffix, then matched as text against the table.
						long port = Convert.ToInt64(val);
						switch ("0x" + port.ToString("X") + "L")
						{
							case "0x11222211L": return "ctPort88OPEN";
							case "0x11333311L": return "ctPortATTUNIX386";
							case "0x11444411L": return "ctPortVINES";
							case "0x11555511L": return "ctPortCHORUS";
							case "0x11666611L": return "ctPortOS2_2x";
							case "0x11777711L": return "ctPortALPHA";
							case "0x11888811L": return "ctPortHP9000";
							case "0x11999911L": return "ctPortINTERACTIVE";
							case "0x11AAAA11L": return "ctPortLYNXOS386";
							case "0x11BBBB11L": return "ctPortAPPLEAUX";
							case "0x11CCCC11L": return "ctPortNECEWS4800";
							case "0x11DDDD11L": return "ctPortWNT386";
							case "0x11EEEE11L": return "ctPortQNX";
							case "0x11FFFF11L": return "ctPortRS6000";
							case "0x22111122L": return "ctPortQNXRTP";
							case "0x22333322L": return "ctPortOS2_1x";
							case "0x22444422L": return "ctPortSCO386";
							case "0x22555522L": return "ctPortMSDOS";
							case "0x22666622L": return "ctPortSUN41";
							case "0x22777722L": return "ctPortMSWINDOWS";
							case "0x22888822L": return "ctPortSOLARIS";
							case "0x22999922L": return "ctPortNLM";
							case "0x22AAAA22L": return "ctPortMIPSABI";
							case "0x22BBBB22L": return "ctPortAPPLE7";
							case "0x22CCCC22L": return "ctPortWIN95";
							case "0x22DDDD22L": return "ctPortLINUX";
							case "0x22EEEE22L": return "ctPortSYSMAN";
							case "0x22FFFF22L": return "ctPortWNTALPHA";
							case "0x33111133L": return "ctPortWNTMIPS";
							case "0x33222233L": return "ctPortSOL386";
							case "0x33333333L": return "ctPortWindowsNT_PowerPC";
							case "0x33444433L": return "ctPortSolarisPowerPC";
							case "0x33555533L": return "ctPort386BSD";
							case "0x33666633L": return "ctPortSGI";
							case "0x33777733L": return "ctPortSPARC_LINUX";
							case "0x33888833L": return "ctPortMACOSX";
							case "0x33999933L": return "ctPortMACLNX";
							case "0x33AAAA33L": return "ctPortNETBSD386";
							case "0x33BBBB33L": return "ctPortDGU386";
							case "0x33CCCC33L": return "ctPortWINCE";
						}
						return "Unknown Port";
					}
					case FORMAT.YES_NO:
					{
						// Rounds first, so 0.4 reads as No and 0.6 as Yes.
						long yesno = Convert.ToInt64(val);
						if (yesno == 0)
							return "No";
						return "Yes";
					}
				}
			}
			catch
			{
				return "Invalid Value";
			}
			return "Invalid DisplayFormat";
		}

		//-----------------------------------------------------------------------------
		private string Convert2hms(long val, FORMAT format)
		{
			// Splits a duration counted in scthrtimbas units per second into days, hours, minutes,
			// seconds and thousandths. Both separators come from the current culture, so the
			// output differs by locale.
			string DecimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			string TimeSeparator = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
			int days;
			int hours;
			int minutes;
			long seconds, decs;
			
			// A zero unit count is replaced by 1 to avoid division by zero, and the replacement is
			// written back to scthrtimbas itself.
			if (scthrtimbas == 0) scthrtimbas = 1;

			seconds = val/scthrtimbas;
			// Example with 1000 units per second: 90,061,500 gives 90,061 seconds and 500
			// thousandths, then 1 day, 1 hour, 1 minute and 1 second; with a colon as the
			// separator, ELAP_TIME_DAY shows 1 - 01 : 01 : 01.
			decs = ((val%scthrtimbas)*1000)/scthrtimbas;

			days = (int) (seconds / 86400);
			seconds -=  days * 3600 * 24;

			hours = (int) (seconds / 3600);
			seconds -= hours * 3600;

			minutes = (int) (seconds / 60);
			seconds -= minutes * 60;

			// ELAP_TIME_SEC leaves out the days, so its hours are the remainder after whole days;
			// ELAP_TIME_MSEC likewise shows only the seconds within the minute.
			if (format == FORMAT.ELAP_TIME_DAY)
				return days.ToString() + " - " + hours.ToString("d2") + " " + TimeSeparator + " " + minutes.ToString("d2") + " " + TimeSeparator + " " + seconds.ToString("d2");
			else if (format == FORMAT.ELAP_TIME_SEC)
				return hours.ToString("d2") + " " + TimeSeparator + " " + minutes.ToString("d2") + " " + TimeSeparator + " " + seconds.ToString("d2") + " " + DecimalSeparator + " " + decs.ToString("d3");
			else if (format == FORMAT.ELAP_TIME_MSEC)
				return seconds.ToString("d2") + " " + DecimalSeparator + " " + decs.ToString("d3");
			return "Invalid DisplayFormat";
		}
	}

//----------------------------------------------
	public class IndexedList : CollectionBase
	{
		/// <summary>
		/// Linear search by exact, case-sensitive name. The first match wins and null is returned
		/// when none matches, so a counter added later under the same name cannot be found this
		/// way. Names include any "[n]" index given at construction.
		/// </summary>
		public Counter this[string Name]
		{
			get 
			{
				foreach(Counter counter in List)
				{
					if(counter.Name == Name)
					{
						return counter;
					}
				}
				return null;
			}
		}

		public Counter this[int index]
		{
			// An index outside the list throws from the underlying list.
			get { return (Counter)List[index]; }
		}


		/// <summary>
		/// Duplicates are accepted; returns the position of the new entry.
		/// </summary>
		public int Add(Counter value)
		{
			return (List.Add(value));
		}

	}



}
