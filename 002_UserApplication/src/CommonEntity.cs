/*
 * Holds one shared set of motor settings that the pages and CommonComponent read and write through
 * CommonEntity.Instance. The instance is built once by a static initializer through the private
 * constructor, which also fills StandbyCurrentItems with "1/32" to "32/32", the same texts as
 * CommonComponent.STANDBYCURRENTS. Every property setter takes the single static _lock before
 * assigning its backing field, while getters read without it. Numeric checks and conversions
 * happen in the callers, which treat an empty string as not yet set.
 */
namespace UserApplication
{
    //单例类
    /// <summary>
    /// Process-wide store of the current settings, all kept as strings except the rotation
    /// byte.
    /// </summary>
    internal class CommonEntity
    {
        /// <summary>
        /// Every string field starts as the empty string rather than null, so callers can Trim or
        /// TryParse a value that has never been set.
        /// </summary>
        private string _constantSpeed = string.Empty;

        private string _pwmVal = string.Empty;
        private string _subdivision = string.Empty;
        private string _sleepCurrent = string.Empty;
        private string _maxSpd = string.Empty;
        private string _minSpd = string.Empty;
        private string _minConstantSpeed = string.Empty;
        private string _maxConstantSpeed = string.Empty;
        private string _spdVMax = string.Empty; //最大速度
        private string _spdVMin = string.Empty; //最小速度
        private string _speedMode = string.Empty;
        private string _acceleration = string.Empty;
        private string _deceleration = string.Empty;
        private string _recovery_temp = string.Empty;
        private string _protection_temp = string.Empty;
        /// <summary>
        /// Rotation starts at 1, and the constructor sets 1 again through the property.
        /// </summary>
        private byte _default_rotation = 1;

        private string _offpwmduty = string.Empty;
        private string _offpwmdutyhigh = string.Empty;
        private string _onpwmduty = string.Empty;
        private string _minpwmduty = string.Empty;
        private string _maxpwmduty = string.Empty;
        //常量速度模式
        private string _spdIMin = string.Empty;//最小速度
        private string _spdIMax = string.Empty;//最大速度
        //闭环速度模式
        private string _spdRMin = string.Empty;//最小速度
        private string _spdRMax = string.Empty;//最大速度
        //开环PWM调速模式
        /// <summary>
        /// These backing fields and properties differ only in case or underscores from the
        /// OFFPWMDuty group. The two groups are separate values and are never synced.
        /// </summary>
        private string _offPWMDuty = string.Empty;
        private string _offPWMDutyHigh = string.Empty;
        private string _onPWMDuty = string.Empty;
        private string _minPWMDuty = string.Empty;
        private string _maxPWMDuty = string.Empty;

        private string _low_gear_max_spd = string.Empty;
        private string _high_gear_max_spd = string.Empty;

        /// <summary>
        /// Filled once by the constructor; the property has no setter, but the list itself can
        /// still be changed by any code holding it.
        /// </summary>
        public List<string> StandbyCurrentItems { get; } = new List<string>();

        /// <summary>
        /// Same labels, in the same order, as CommonComponent.subStr and subStrEn, so an index
        /// picked from either source means the same subdivision; unlike those arrays, these lists
        /// have setters and can be replaced.
        /// </summary>
        public List<string> SubdivisionItemsCn { get; set; } = new List<string>
            { "256", "128", "64", "32", "16", "8", "4", "2", "全步" };
        public List<string> SubdivisionItemsEn { get; set; } = new List<string>
            { "256", "128", "64", "32", "16", "8", "4", "2", "Full_step" };
        /// <summary>
        /// Same codes as CommonComponent.subs: position i holds 8 - i, pairing each subdivision
        /// label with its code.
        /// </summary>
        public static readonly byte[] subs = { 8, 7, 6, 5, 4, 3, 2, 1, 0 };

        /// <summary>
        /// Runs once, from the _instance initializer. Its assignments go through the setters, so
        /// each one takes _lock; the string properties end empty and DEFAULT_ROTATION ends at 1,
        /// the same as their field initializers.
        /// </summary>
        private CommonEntity()
        {
            this.STANDBY_CURRENT = string.Empty;
            this.PWM_VAL = string.Empty;
            this.SUBDIVISION = string.Empty;

            this.STANDBY_CURRENT = string.Empty;
            this.MAX_SPD = string.Empty;
            this.MIN_SPD = string.Empty;
            this.SPD_V_MAX = string.Empty;
            this.SPD_V_MIN = string.Empty;
            MINPWMDuty = string.Empty;
            MAXPWMDuty = string.Empty;
	        this.SPEED_MODE = string.Empty;
            this.acceleration = string.Empty;

            this.DEFAULT_ROTATION = 1;

            // i runs from 1 to 32, giving 32 items where position k - 1 holds "k/32", so a
            // position matches the index STANDBYCURRENTSLeave stores.
            for (int i = 1; i <= 32; i++)
            {
                StandbyCurrentItems.Add($"{i}/32");
            }
        }

        /// <summary>
        /// Static initializers run in declaration order, so _lock exists before _instance is built;
        /// the constructor's setters lock on it, and moving _instance above this line would make
        /// them lock on null and fail type initialization.
        /// </summary>
        private static readonly Object _lock = new object();
        private static readonly CommonEntity _instance = new CommonEntity();
        /// <summary>
        /// Always the same object; nothing here creates a second instance or resets this one.
        /// </summary>
        public static CommonEntity Instance => _instance;

        public string recovery_temp
        {
            get => _recovery_temp;
            set
            {
                // The lock orders concurrent writers only; a getter can run at the same time and,
                // because reference assignment is atomic, sees either the old or the new string.
                lock (_lock)
                {
                    _recovery_temp = value;
                }
            }
        }

        public string protection_temp
        {
            get => _protection_temp;
            set
            {
                lock (_lock)
                {
                    _protection_temp = value;
                }
            }
        }

        /// <summary>
        /// The value is a byte, so assigning an int needs an explicit cast, and any value from 0 to
        /// 255 is accepted.
        /// </summary>
        public byte DEFAULT_ROTATION
        {
            get => _default_rotation;
            set
            {
                lock (_lock)
                {
                    _default_rotation = value;
                }
            }
        }

        public string CONSTANT_SPEED
        {
            get => _constantSpeed;
            set
            {
                lock (_lock)
                {
                    _constantSpeed = value;
                }
            }
        }

        /// <summary>
        /// 工作电流  254 pwm值
        /// </summary>
        public string PWM_VAL
        {
            // MotorCurrentLeave writes the rounded current times 375 here, for example "450" for
            // 1.2.
            get => _pwmVal;
            set
            {
                lock (_lock)
                {
                    _pwmVal = value;
                }
            }
        }


        /// <summary>
        /// 细分
        /// </summary>
        public string SUBDIVISION
        {
            // Holds the combo index as text, "0" for "256" up to "8" for full step, not the code
            // from subs.
            get => _subdivision;
            set
            {
                lock (_lock)
                {
                    _subdivision = value;
                }
            }
        }

        /// <summary>
        /// 静止电流IHOLD
        /// </summary>
        public string STANDBY_CURRENT
        {
            // Holds the zero-based position in the 1/32 to 32/32 list as text: "0" for "1/32",
            // "31" for "32/32".
            get => _sleepCurrent;
            set
            {
                lock (_lock)
                {
                    _sleepCurrent = value;
                }
            }
        }

        /// <summary>
        /// 最大转速
        /// </summary>
        public string MAX_SPD
        {
            // MaxSpeedLeave writes this only for a non-negative integer at least MIN_SPD, and
            // MinSpeedLeave reads it as the upper bound.
            get => _maxSpd;
            set
            {
                lock (_lock)
                {
                    _maxSpd = value;
                }
            }
        }
         /// <summary>
         /// 低档最大转速
         /// </summary>
        public string LOW_GEAR_MAX_SPD
        {
            get => _low_gear_max_spd;
            set
            {
                lock (_lock)
                {
                    _low_gear_max_spd = value;
                }
            }
        }
         /// <summary>
         /// 高档最大转速
         /// </summary>
        public string HIGH_GEAR_MAX_SPD
        {
            get => _high_gear_max_spd;
            set
            {
                lock (_lock)
                {
                    _high_gear_max_spd = value;
                }
            }
        }

        /// <summary>
        /// 最小转速
        /// </summary>
        public string MIN_SPD
        {
            // MinSpeedLeave writes this only for a non-negative integer not above MAX_SPD, and
            // MaxSpeedLeave reads it as the lower bound.
            get => _minSpd;
            set
            {
                lock (_lock)
                {
                    _minSpd = value;
                }
            }
        }

        /// <summary>
        /// 速度调整模式最大转速
        /// </summary>
        public string SPD_V_MAX
        {
            get => _spdVMax;
            set
            {
                lock (_lock)
                {
                    _spdVMax = value;
                }
            }
        }

        /// <summary>
        /// 速度调整模式最小转速
        /// </summary>
        public string SPD_V_MIN
        {
            get => _spdVMin;
            set
            {
                lock (_lock)
                {
                    _spdVMin = value;
                }
            }
        }
        /// <summary>
        /// 模式调整点
        /// </summary>
        public string SPEED_MODE
        {
            // Keeps the text as typed; the 20-bit value derived from it goes into word 10 of the
            // config list, not here.
            get => _speedMode;
            set
            {
                lock (_lock)
                {
                    _speedMode = value;
                }
            }
        }
        /// <summary>
        /// 常速模式最小转速
        /// </summary>
        public string MIN_CONSTANT_SPEED
        {
            // MinSpeedLeave sets this to "0" whenever it accepts a minimum.
            get => _minConstantSpeed;
            set
            {
                lock (_lock)
                {
                    _minConstantSpeed = value;
                }
            }
        }
        /// <summary>
        /// 常速模式最大转速
        /// </summary>
        public string MAX_CONSTANT_SPEED
        {
            // MaxSpeedLeave copies each accepted MAX_SPD text here.
            get => _maxConstantSpeed;
            set
            {
                lock (_lock)
                {
                    _maxConstantSpeed = value;
                }
            }
        }
        /// <summary>
        /// 加速度
        /// </summary>
        public string acceleration
        {
            // Stored exactly as typed once it parses to a positive integer, while deceleration
            // stores the parsed number's text instead.
            get => _acceleration;
            set
            {
                lock (_lock)
                {
                    _acceleration = value;
                }
            }
        }
        /// <summary>
        /// 减速度
        /// </summary>
        public string deceleration
        {
            get => _deceleration;
            set
            {
                lock (_lock)
                {
                    _deceleration = value;
                }
            }
        }


        public string OFFPWMDuty
        {
            get => _offpwmduty;
            set
            {
                lock (_lock)
                {
                    _offpwmduty = value;
                }
            }
        }
        /// <summary>
        /// 停止负占空比百分比-高
        /// </summary>
        public string OFFPWMDutyHigh
        {
            get => _offpwmdutyhigh;
            set
            {
                lock (_lock)
                {
                    _offpwmdutyhigh = value;
                }
            }
        }
        /// <summary>
        /// 启动占空比百分比
        /// </summary>
        public string ONPWMDuty
        {
            get => _onpwmduty;
            set
            {
                lock (_lock)
                {
                    _onpwmduty = value;
                }
            }
        }
        /// <summary>
        /// 最小占空比百分比
        /// </summary>
        public string MINPWMDuty
        {
            get => _minpwmduty;
            set
            {
                lock (_lock)
                {
                    _minpwmduty = value;
                }
            }
        }
        /// <summary>
        /// 最大占空比百分比
        /// </summary>
        public string MAXPWMDuty
        {
            get => _maxpwmduty;
            set
            {
                lock (_lock)
                {
                    _maxpwmduty = value;
                }
            }
        }
		/// <summary>
		/// 常量速度模式最小转速
		/// </summary>
		public string SPD_I_MIN
		{
			get => _spdIMin;
			set
			{
				lock (_lock)
				{
					_spdIMin = value;
				}
			}
		}

		/// <summary>
		/// 常量速度模式最大转速
		/// </summary>
		public string SPD_I_MAX
		{
			get => _spdIMax;
			set
			{
				lock (_lock)
				{
					_spdIMax = value;
				}
			}
		}

		/// <summary>
		/// 闭环速度模式最小转速
		/// </summary>
		public string SPD_R_MIN
		{
			get => _spdRMin;
			set
			{
				lock (_lock)
				{
					_spdRMin = value;
				}
			}
		}

		/// <summary>
		/// 闭环速度模式最大转速
		/// </summary>
		public string SPD_R_MAX
		{
			get => _spdRMax;
			set
			{
				lock (_lock)
				{
					_spdRMax = value;
				}
			}
		}

		public string OFF_PWM_DUTY
		{
			get => _offPWMDuty;
			set
			{
				lock (_lock)
				{
					_offPWMDuty = value;
				}
			}
		}

		/// <summary>
		/// 停止负占空比百分比-高
		/// </summary>
		public string OFF_PWM_DUTY_HIGH
		{
			get => _offPWMDutyHigh;
			set
			{
				lock (_lock)
				{
					_offPWMDutyHigh = value;
				}
			}
		}
		/// <summary>
		/// 启动占空比百分比
		/// </summary>
		public string ON_PWM_DUTY
		{
			get => _onPWMDuty;
			set
			{
				lock (_lock)
				{
					_onPWMDuty = value;
				}
			}
		}
		/// <summary>
		/// 最小占空比百分比
		/// </summary>
		public string MIN_PWM_DUTY
		{
			get => _minPWMDuty;
			set
			{
				lock (_lock)
				{
					_minPWMDuty = value;
				}
			}
		}
		/// <summary>
		/// 最大占空比百分比
		/// </summary>
		public string MAX_PWM_DUTY
		{
			get => _maxPWMDuty;
			set
			{
				lock (_lock)
				{
					_maxPWMDuty = value;
				}
			}
		}
	}
}
