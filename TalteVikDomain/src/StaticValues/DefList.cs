/*
 * Maps the numeric codes for driver models, interface boards, digital I/O functions, analog
 * monitor channels and parameter IDs onto names, as nested enums of one static class. Only the
 * numbers matter, not the order of declaration, and several enums list members out of numeric
 * order. The Fw000 and Fw300 enums for DIO and parameters reuse many names at different numbers,
 * so a raw value can be named only once it is known which of the two enums applies. Many members
 * have explicit values while their neighbours count up implicitly, so inserting a member can move
 * or duplicate values further down.
 */
using System.Text.Json.Serialization;


namespace TalteVik.Domain.StaticValues;

public static class DefList
{
    /// <summary>
    /// Japanese is 0, so default(LanguageSel) and any field left unassigned select Japanese.
    /// </summary>
    public enum LanguageSel
    {
        Japanese = 0,
        English
    }

    /// <summary>
    /// Backed by uint, and UNKNOWN is 0, so default(DriverModelNo) is UNKNOWN. Casting a raw number
    /// that has no member here gives an unnamed value, not UNKNOWN. A caller that needs a name must
    /// check Enum.IsDefined first. For example, (DriverModelNo)13 has no name, while 12 is
    /// MC_210C_6018.
    /// </summary>
    public enum DriverModelNo : uint
    {
        // EtherCAT 周辺
        MC_200C_6018 = 11,
        MC_210C_6018 = 12,

        // Linear AMP
        MC_200_7220 = 10,
        MC_300_7220 = 20,

        // ── RALREVANRemote が載るベンダー独自拡張機種 ──
        MC_200_4010_FENRAREL = 1000, // 1000  HPK拡張AMPリニア
        MC_200C3_0503_MELRILIX = 1001, // 1001  MELRILIX? AMPC3
        UNKNOWN = 0,
    }
    /// <summary>
    /// USB is 0, so default(InterfaceModelNo) is USB, not UNKNOWN. An interface that has not been
    /// read yet must be set to UNKNOWN explicitly, or it is indistinguishable from a real USB
    /// reading.
    /// </summary>
    public enum InterfaceModelNo : uint
    {
        USB = 0,
        IO = 1,
        /// <summary>
        /// Each BUS variant is its plain ShortSPI code plus 10: POS 5 becomes 15, VEL 6 becomes 16,
        /// CUR 7 becomes 17.
        /// </summary>
        ShortSPI_POS = 5,
        ShortSPI_VEL = 6,
        ShortSPI_CUR = 7,
        ShortSPI_BUS_POS = 15,
        ShortSPI_BUS_VEL = 16,
        ShortSPI_BUS_CUR = 17,
        SPI = 40,
        /// <summary>
        /// The _REV0 members are separate codes with no arithmetic link to their current
        /// counterparts. SPI_REV0 is 10 below SPI at 40, yet ABCCORE_REV0 at 128 is above ABCCORE
        /// at 100. Compare exact values and never derive one from the other.
        /// </summary>
        SPI_REV0 = 10,
        Ethernet = 50,
        Ethernet_REV0 = 20,
        CAN = 60,
        CAN_REV0 = 25,
        ABCCORE = 100,
        ABCCORE_REV0 = 128,
        EtherCAT = 200,
        EtherCAT_REV0 = 1000,
        MECHATROLINK3 = 220,
        MECHATROLINK3_REV0 = 1100,
        CCLink = 1200,
        EtherNET_IP = 1300,
        PROFIBUS = 1400,
        Bluetooth = 1500,

        /// <summary>
        /// 65535 is the largest 16-bit unsigned value. No other member comes close, so it cannot
        /// collide with a listed code.
        /// </summary>
        UNKNOWN = 65535,
    }

    /// <summary>
    /// Input functions use small codes from 1 to 23 and outputs start at 500, so an input and an
    /// output code never share a number. UNSELECTED, 0, is the default.
    /// </summary>
    public enum DioContents_Fw000 : uint
    {
        UNSELECTED = 0,
        DIN_SMODE = 1,
        DIN_MODE = 2,
        DIN_HOME = 3,
        DIN_HARDSTOP = 4,
        DIN_SOFTSTOP = 5,
        DIN_LSF = 6,
        DIN_LSR = 7,
        DIN_LSO = 8,
        /// <summary>
        /// 9 and 10 are named placeholders. 19 has no member at all, so a raw 19 converts to an
        /// unnamed value.
        /// </summary>
        RESERVED_9 = 9,
        RESERVED_10 = 10,
        DIN_CGAIN2 = 11,
        DIN_TRQDIR = 12,
        DIN_JOGCW = 13,
        DIN_JOGCCW = 14,
        DIN_COUNTCLEAR = 15,
        DIN_ALMRST = 16,
        DIN_SVON = 17,
        DIN_SYNC = 18,
        /// <summary>
        /// The four general inputs occupy 20–23, one code per input, unlike the single GENERAL
        /// member of DioContents_Fw300.
        /// </summary>
        GENERAL_DIN1 = 20,
        GENERAL_DIN2 = 21,
        GENERAL_DIN3 = 22,
        GENERAL_DIN4 = 23,
        /// <summary>
        /// Outputs begin at 500 here and in DioContents_Fw300, and the three output codes are
        /// identical in both enums.
        /// </summary>
        DOUT_RDY = 500,
        DOUT_ALARM = 501,
        DOUT_INPOS = 502,
    };

    /// <summary>
    /// Only codes 1–3, 11 and 13–18 sit at the same numbers as in DioContents_Fw000. From 4 to 10
    /// the meanings shift by one. For example, a raw 5 is DIN_SOFTSTOP under Fw000 but DIN_HARDSTOP
    /// here. Interpreting a code against the wrong enum therefore silently picks the wrong
    /// function.
    /// </summary>
    public enum DioContents_Fw300 : uint
    {
        UNKNOWN = 0,
        /// <summary>
        /// A single GENERAL member at 20. The values 21–23, named in DioContents_Fw000, have no
        /// name here.
        /// </summary>
        GENERAL = 20,
        DIN_SMODE = 1,
        DIN_TMODE = 2,
        DIN_HOME = 3,
        /// <summary>
        /// DIN_ZERO takes 4, which pushes HARDSTOP through LSO up by one compared with
        /// DioContents_Fw000, and DIN_REFDIR takes 10, a reserved slot there.
        /// </summary>
        DIN_ZERO = 4,
        DIN_HARDSTOP = 5,
        DIN_SOFTSTOP = 6,
        DIN_LSF = 7,
        DIN_LSR = 8,
        DIN_LSO = 9,
        DIN_REFDIR = 10,
        DIN_CGAIN2 = 11,
        DIN_CGAIN3 = 12,
        DIN_JOGCW = 13,
        DIN_JOGCCW = 14,
        DIN_COUNTCLEAR = 15,
        DIN_ALMRST = 16,
        DIN_SVON = 17,
        DIN_SYNC = 18,
        DOUT_RDY = 500,
        DOUT_ALARM = 501,
        DOUT_INPOS = 502,
    };

    /// <summary>
    /// Declared out of order, but the values form a contiguous run from 0 to 8. There is no "none"
    /// member, so default(MonContents) is DIFF. Enum.GetValues returns members sorted by value,
    /// giving DIFF, REF_SPD, NOW_SPD, NOW_CUR, REF_POS, and so on, not the declaration order shown.
    /// </summary>
    public enum MonContents : uint
    {
        REF_POS = 4,
        NOW_POS = 5,
        DIFF = 0,
        REF_SPD = 1,
        NOW_SPD = 2,
        REF_CUR = 6,
        NOW_CUR = 3,
        REF_CUR_ABS = 7,
        NOW_CUR_ABS = 8,
    };

    // ParamID 番号（RALREVANRemote Fw0.00-compatible 機種 準拠）
    public enum ParamContents_Fw000
    {
        TOTAL_GAIN = 0,
        INTEGRAL_GAIN,
        VELOCITY_FB_GAIN,
        POSITION_GAIN,
        VELOCITY_FF_GAIN,
        P_GAIN,
        SUPPRESSION_GAIN,
        D_GAIN,
        I_LIMIT,
        FILTER_OR_RIGIDITY_1,
        TOTAL_GAIN_STOPPED_OR_2ND, //10
        INTEGRAL_GAIN_STOPPED_OR_2ND,
        VELOCITY_FB_GAIN_STOPPED_OR_2ND,
        POSITION_GAIN_STOPPED_OR_2ND,
        VELOCITY_FF_GAIN_STOPPED_OR_2ND,
        P_GAIN_STOPPED_OR_2ND,
        SUPPRESSION_GAIN_STOPPED_OR_2ND,
        D_GAIN_STOPPED_OR_2ND,
        I_LIMIT_STOPPED_OR_2ND,
        FILTER_OR_RIGIDITY_2,
        INPOS_RANGE, // 20
        OVERLOAD_ALARM_TIME,
        DEV_EXCESS_DEVIATION_ALARM,
        MON1_OUT,
        MON2_OUT,
        MON_SCALE_POSERR,
        MON_SCALE_SPEED,
        MON_SCALE_CURRENT,
        MON_MAX_CURRENT,
        DANGEROUS_SPEED,
        CMD_PULSE_TYPE,// 30
        DIRECTION,
        ELEC_GEAR_NUM,
        ELEC_GEAR_DEN,
        ENC_RES_UPPER,
        ENC_RES_LOWER,
        SPEED_SAMPLING_PERIOD,
        /// <summary>
        /// Split values come as consecutive pairs, the _UPPER member first. Here ENC_RES_UPPER is
        /// 34 and ENC_RES_LOWER is 35. Keep both members adjacent when editing.
        /// </summary>
        MOTOR_POLES,
        SENSOR_TYPE,
        COMMUTATION_OFFSET,
        CS_LOGIC, // 40
        COMM_PITCH_HI,
        COMM_PITCH_LO,
        POLE_DETECT_WAIT,
        POLE_DETECT_MODE,
        MOTOR_OUTPUT_TYPE,
        CS_ENC_REL,
        /// <summary>
        /// The explicit 48 leaves 47 unnamed. Inserting a member above this point shifts CS_ENC_REL
        /// but not this member.
        /// </summary>
        CURRENT_I_GAIN = 48,
        CURRENT_I_LIMIT_OR_ID_I_GAIN,
        CURRENT_GAIN, // 50
        U_FB_OR_ID_GAIN,
        TORQUE_POLARITY,
        TORQUE_LIMIT_CW,
        TORQUE_LIMIT_CCW,
        V_PHASE_CURRENT_FB_GAIN,
        CMD_MAX_OR_INTERNAL_CURRENT_CMD1,
        INTERNAL_CMD_VALUE,
        VARIOUS_SETTINGS,
        HOME_START_DELAY,
        ACTION_MODE, // 60
        ORIGIN_OPERATION_MODE,
        INTERNAL_CMD_RPM,
        INTERNAL_CMD_ACCEL,
        INTERNAL_CMD_DECEL,
        HOME_RPM,
        SOFT_LIMIT_FWD_UPPER,
        SOFT_LIMIT_FWD_LOWER,
        SOFT_LIMIT_REV_UPPER,
        SOFT_LIMIT_REV_LOWER,
        LIMIT_SENSOR_LOGIC, // 70
        /// <summary>
        /// PARAM_71 through PARAM_73 are named placeholders for 71–73. No member exists for 74 or
        /// 75.
        /// </summary>
        PARAM_71,
        PARAM_72,
        PARAM_73,
        /// <summary>
        /// Fixed at 76. Adding three implicit members between CURRENT_I_GAIN and PARAM_73 would
        /// push PARAM_73 to 76 as well. C# accepts duplicate enum values without error, and
        /// Enum.ToString then may return either name.
        /// </summary>
        SHIFT_ANGLE = 76,
        MODEL_NO,
        USB_BAUDRATE,
        PARAMETER_ID,
        ALARM_HISTORY1, //80
        ALARM_HISTORY2,
        ALARM_HISTORY3,
        ALARM_HISTORY4,
        ALARM_HISTORY5,
        LIMIT_ALARM,
        ALARM,
        DRIVER_STATUS,
        INERTIA,
        COMMUTATING_ELECTRICAL_ANGLE,
        /// <summary>
        /// 90 is skipped before this pair and 93 after it, so CUR_POS is 91–92 and CMD_POS is
        /// 94–95.
        /// </summary>
        CUR_POS_UPPER = 91,
        CUR_POS_LOWER,
        CMD_POS_UPPER = 94,
        CMD_POS_LOWER,
        FIRMWARE_VERSION_NO,
        /// <summary>
        /// 97 and 98 are unnamed. CHECKSUM is 99 here but 428 in ParamContents_Fw300.
        /// </summary>
        CHECKSUM = 99,
        CONT_RATED_CURRENT,
        RATED_CURRENT_10S,
        RATED_CURRENT_3S,
        INSTANT_MAX_CURRENT,
        /// <summary>
        /// Restarts at 107 after an unnamed 104–106.
        /// </summary>
        DIRECTION_CHECK = 107,
        ABS_COMM_FORMAT,
        ANALOG_REF,
        ABS_OFFSET_UPPER = 111,
        ABS_OFFSET_LOWER,
        /// <summary>
        /// The four DIN mode slots are 113–116. ParamContents_Fw300 places DIN1_MODE to DIN4_MODE
        /// at 304–307 instead.
        /// </summary>
        DIN1_MODE,
        DIN2_MODE,
        DIN3_MODE,
        DIN4_MODE,
        /// <summary>
        /// 117 and 118 are unnamed. The graph and trigger members that follow count up from 120 to
        /// 126.
        /// </summary>
        SUPPLY_VOLTAGE = 119,
        GRAPH_DATA_COMMAND,
        GRAPH_SAMPLING_TIME,
        TRIGGER_SOURCE,
        TRIGGER_LEVEL_1,
        TRIGGER_MODE_OR_LEVEL_2,
        TRIGGER_POSITION_OR_MODE,
        TRIGGER_POSITION_220,
        /// <summary>
        /// Restarts at 130. This run continues implicitly through ORIGIN_SHIFT_PULSE_LOWER at 141,
        /// including GRAPH_MONITOR_ADDR1–4 at 136–139.
        /// </summary>
        ORIGIN_CONTACT_PULSE_MOVE = 130,
        ORIGIN_CONTACT_TORQUE,
        ORIGIN_CONTACT_TIME,
        ENC_POS_COMM_MODE,
        ENC_POS_COMM_BAUD,
        ENCODER_STATUS,
        GRAPH_MONITOR_ADDR1,
        GRAPH_MONITOR_ADDR2,
        GRAPH_MONITOR_ADDR3,
        GRAPH_MONITOR_ADDR4,
        PARAM_140,
        ORIGIN_SHIFT_PULSE_LOWER,
        /// <summary>
        /// 142 and 143 are unnamed. This run covers 144–146.
        /// </summary>
        AUTOTUNE_MEAS_TIME = 144,
        TOTAL_GAIN_COEF,
        INTEGRAL_GAIN_COEF,
        /// <summary>
        /// Restarts at 149 and counts to TORQUE_CONST_LOWER at 161, with placeholders at 150 and
        /// 155.
        /// </summary>
        ELECTRONIC_THERMAL_MODE = 149,
        PARAM_150,
        MOTOR_RES_LOWER,
        MOTOR_LD_UPPER,
        MOTOR_LD_LOWER,
        MOTOR_LQ_UPPER,
        PARAM_155,
        FLUX_UPPER,
        FLUX_LOWER,
        INERTIA_UPPER,
        INERTIA_LOWER,
        TORQUE_CONST_UPPER, // 160
        TORQUE_CONST_LOWER,

        /// <summary>
        /// The largest member, well above the last implicit value of 161. Everything from 162 to
        /// 198 has no name.
        /// </summary>
        GROUP_OPERATION_END = 199,
    }

    // ParamID 番号（RALREVANRemote Fw3.00-compatible 機種 準拠）
    public enum ParamContents_Fw300 : uint
    {
        // ─────── P000-P029 系統: モータ／電流制御系 ───────
        SENSOR_TYPE = 0,                        // センサ種別
        MOTOR_MODEL_NO,                         // 接続モータ型番
        ABS_FORMAT,                             // アブソベンフォーマット
        ABS_BAUDRATE,                           // アブソベンBaudrate
        PULSE_MULTI_VALUE,                      // 複合型式でのパルス多回転成分
        PULSE_SINGLE_VALUE,                     // 分解能パルス1回転分
        POLE_VALUE,                             // モータ極数
        MOTOR_R_VALUE,                          // モータ巻線抵抗
        MOTOR_LD_VALUE,                         // モータ巻線インダクタンス（d軸）
        MOTOR_LQ_VALUE,                         // モータ巻線インダクタンス（q軸）
        MOTOR_MOMENT_INERTIA,                   // モータ慣性モーメント
        MOTOR_TRQ_CONSTANT,                     // モータトルク定数
        MOTOR_RATED_CURRENT,                    // モータ定格電流（非公開）
        MOTOR_MAX_CURRENT,                      // モータ最大電流（非公開）
        MOTOR_INIT_POSITION,                    // モータ初期位置（非公開）
        ABS_PULSE_OFS,                          // アブソ初期パルスオフセット
        ABSENC_IGNORE_BIT,                      // アブソベン無視ビット
        DRIVER_MODEL_NO,                        // ドライバ型番

        /// <summary>
        /// The explicit 18 equals what the count would give anyway. Adding a member in the 0–17 run
        /// would make DRIVER_MODEL_NO 18 as well, a silent duplicate.
        /// </summary>
        CARRIER_HZ = 18,                        // キャリア周波数
        DRIVER_ID = 19,                         // ドライバID
        /// <summary>
        /// 20–35 have no members. The next block starts at 100 and counts implicitly to
        /// ELEGEAR_DENOMINATOR at 117.
        /// </summary>
        SPEED_COEF_SEL = 36,                    // 速度検出係数選択

        OPE_MODE = 100,                         // 動作モード
        HIGH_INTERFACE,                         // HighInterfaceModel
        RETORI_MODE,                            // 原点復帰モード
        INPOS_RANGE,                            // 位置決め完了範囲
        INIT_LEN,                               // 初期化移動量
        INIT_WAIT_LEN,                          // 初期化移動待機量

        ROT_SPEED,                              // 回転速度
        RETORI_SPEED,                           // 原点復帰速度

        STD_UP_HZ_LIM,                          // スタンパ上下Hzリミット
        STD_DW_HZ_LIM,
        RETORI_BUTTING_CURRENT,                 // 原点復帰当て付け電流（非公開）
        RETORI_BUTTING_POSDEV,                  // 原点復帰当て付け位置偏差（非公開）
        RETORI_PULSE_OFFSET,                    // 原点復帰パルスオフセット

        IN_ORDER_CURRENT,                       // 内部指令電流
        TRQ_CW_CCW,                             // トルクリミットCW,CCW
        CMD_ENC_DIR,                            // 指令エンコーダ方向
        ELEGEAR_NUMERATOR,                      // 電子ギア分子
        ELEGEAR_DENOMINATOR,                    // 電子ギア分母

        /// <summary>
        /// Control conditions 0, 1 and 2 each get a 25-wide block starting at 200, 225 and 250.
        /// Each block holds the same 14 members in the same order, ending 13 above its start. So
        /// member k of condition n is 200 + 25n + k; for example, GAIN2_P_KP is 250 + 5 = 255. Keep
        /// all three blocks in step when adding a gain.
        /// </summary>
        GAIN0_C_KP = 200,                       // 制御条件0 電流制御 比例ゲイン
        GAIN0_C_KI,                             // 制御条件0 電流制御 積分ゲイン
        GAIN0_V_KP,                             // 制御条件0 速度制御 比例ゲイン
        GAIN0_V_KI,                             // 制御条件0 速度制御 積分ゲイン
        GAIN0_V_KFF,                            // 制御条件0 速度制御 フィードフォワードゲイン(FF)
        GAIN0_P_KP,                             // 制御条件0 位置制御 比例ゲイン
        GAIN0_P_KI,                             // 制御条件0 位置制御 積分ゲイン
        GAIN0_P_KD,                             // 制御条件0 位置制御 微分ゲイン
        GAIN0_P_KFF,                            // 制御条件0 位置制御 フィードフォワードゲイン(FF)
        GAIN0_KAWU,                             // 制御条件0 アンチワインドアップゲイン
        GAIN0_P_KAWU,                           // 制御条件0 位置制御アンチワインドアップゲイン
        GAIN0_C_KAWU,                           // 制御条件0 電流制御アンチワインドアップゲイン
        GAIN0_V_KD,                             // 制御条件0 速度制御 外乱オブザーバゲイン
        GAIN0_V_K2DOF,                          // 制御条件0 速度制御 2DOF制御係数
        GAIN1_C_KP = 225,                       // 制御条件1 電流制御 比例ゲイン
        GAIN1_C_KI,                             // 制御条件1 電流制御 積分ゲイン
        GAIN1_V_KP,                             // 制御条件1 速度制御 比例ゲイン
        GAIN1_V_KI,                             // 制御条件1 速度制御 積分ゲイン
        GAIN1_V_KFF,                            // 制御条件1 速度制御 フィードフォワードゲイン(FF)
        GAIN1_P_KP,                             // 制御条件1 位置制御 比例ゲイン
        GAIN1_P_KI,                             // 制御条件1 位置制御 積分ゲイン
        GAIN1_P_KD,                             // 制御条件1 位置制御 微分ゲイン
        GAIN1_P_KFF,                            // 制御条件1 位置制御 フィードフォワードゲイン(FF)
        GAIN1_KAWU,                             // 制御条件1 アンチワインドアップゲイン
        GAIN1_P_KAWU,                           // 制御条件1 位置制御アンチワインドアップゲイン
        GAIN1_C_KAWU,                           // 制御条件1 電流制御アンチワインドアップゲイン
        GAIN1_V_KD,                             // 制御条件1 速度制御 外乱オブザーバゲイン
        GAIN1_V_K2DOF,                          // 制御条件1 速度制御 2DOF制御係数
        GAIN2_C_KP = 250,                       // 制御条件2 電流制御 比例ゲイン
        GAIN2_C_KI,                             // 制御条件2 電流制御 積分ゲイン
        GAIN2_V_KP,                             // 制御条件2 速度制御 比例ゲイン
        GAIN2_V_KI,                             // 制御条件2 速度制御 積分ゲイン
        GAIN2_V_KFF,                            // 制御条件2 速度制御 フィードフォワードゲイン(FF)
        GAIN2_P_KP,                             // 制御条件2 位置制御 比例ゲイン
        GAIN2_P_KI,                             // 制御条件2 位置制御 積分ゲイン
        GAIN2_P_KD,                             // 制御条件2 位置制御 微分ゲイン
        GAIN2_P_KFF,                            // 制御条件2 位置制御 フィードフォワードゲイン(FF)
        GAIN2_KAWU,                             // 制御条件2 アンチワインドアップゲイン
        GAIN2_P_KAWU,                           // 制御条件2 位置制御アンチワインドアップゲイン
        GAIN2_C_KAWU,                           // 制御条件2 電流制御アンチワインドアップゲイン
        GAIN2_V_KD,                             // 制御条件2 速度制御 外乱オブザーバゲイン
        GAIN2_V_K2DOF,                          // 制御条件2 速度制御 2DOF制御係数

        /// <summary>
        /// Runs implicitly from 300 to BRAKE_OVEREXC_VOLTAGE at 321. For example, DIN1_MODE lands
        /// at 304 and DAC_CH1_SEL at 309.
        /// </summary>
        PULSE_TYPE = 300,                       // パルス指令形式
        MAX_TORQUE,                             // 最大トルク（定格電流×P303/100 相当）
        BASE_TORQUE_REF,                        // ベーストルクリファレンス
        DIR_TORQUE,                             // 回転方向トルク指令
        DIN1_MODE,                              // DI1機能設定
        DIN2_MODE,                              // DI2機能設定
        DIN3_MODE,                              // DI3機能設定
        DIN4_MODE,                              // DI4機能設定
        DOUT1_MODE,                             // DO1機能設定

        DAC_CH1_SEL,                            // アナログ出力CH1割付
        DAC_CH2_SEL,                            // アナログ出力CH2割付
        DAC_CH3_SEL,                            // アナログ出力CH3割付
        DAC_CH4_SEL,                            // アナログ出力CH4割付

        DIFF_SCALE,                             // DAC 位置偏差出力スケール
        SPD_SCALE,                              // DAC 速度出力スケール
        CUR_SCALE,                              // DAC 電流出力スケール

        ENC_OUTPUT_MODE,                        // エンコーダ出力モード
        ENC_OUT_BAUDRATE,                       // エンコーダ出力通信レート

        BRAKE_RELEASE_MODE,                     // ブレーキ解除モード
        BRAKE_RELEASEVOLTAGE,                   // ブレーキ解除電圧
        BRAKE_ON_DELAY_TIME,                    // ブレーキON遅延時間
        BRAKE_OVEREXC_VOLTAGE,                  // ブレーキ励磁過電流

        /// <summary>
        /// 400–417 hold the alarm thresholds, in CW/CCW pairs from 410. 418 and 419 are unnamed.
        /// </summary>
        ALARM_RELATED_SETTING = 400,            // 各種アラーム関連設定（P401以降の格納先）
        ELE_THRM_CONTINUE,                      // 連続定格電流
        ELE_THRM_10SEC,                         // 10s定格電流
        ELE_THRM_3SEC,                          // 3s定格電流
        ELE_THRM_100MS,                         // 瞬時最大電流
        ELE_THRM_CONTINUE_TIME,                 // 連続定格時間
        POSDIFF_EXCESS,                         // 偏差過大有効範囲
        OVER_SPEED,                             // 過速度アラーム閾値
        INPOS_ALARM,                            // 移動超過アラーム閾値（Up/Down同一）
        OSCILATE_ALARM,                         // 振動検知閾値
        IQ_LIM_CW,                              // 過大電流アラーム閾値（閉ループ）CW
        IQ_LIM_CCW,                             // 過大電流アラーム閾値（閉ループ）CCW
        POS_LIM_CW,                             // 過大位置偏差アラーム閾値CW
        POS_LIM_CCW,                            // 過大位置偏差アラーム閾値CCW
        SPD_LIM_CW,                             // 過大速度アラーム閾値CW
        SPD_LIM_CCW,                            // 過大速度アラーム閾値CCW
        ACC_LIM_CW,                             // 過大加速度アラーム閾値CW
        ACC_LIM_CCW,                            // 過大加速度アラーム閾値CCW

        /// <summary>
        /// The alarm history and status run from 420 to LIMIT_ALARM at 430. ALARM is 425 here but
        /// 86 in ParamContents_Fw000.
        /// </summary>
        ALARM_PREV = 420,                       // 前回アラーム
        ALARM_2T,                               // 2T前アラーム
        ALARM_3T,                               // 3T前アラーム
        ALARM_4T,                               // 4T前アラーム
        ALARM_5T,                               // 5T前アラーム
        ALARM,                                  // アラーム
        DRIVER_STS,                             // ドライバ動作状態
        FIRM_VERSION_NO,                        // ファームウェアバージョンNo.
        CHECKSUM,                               // チェックサム
        ALARM_SUB,                              // リミットスイッチアラーム（補助データ）
        LIMIT_ALARM,

        /// <summary>
        /// Starts a short implicit run at 500–502.
        /// </summary>
        DRIVER_ID_SUB = 500,                    // ドライバIDサブ（Word500）
        ML3_TX_BYTES,                           // RALREVAN3 送信バイト数
        ML3_SLAVE_ADDR,                         // RALREVAN3 子局アドレス

        // ─────── P600-P699: オートゲインチューニング系 ───────
        AT_THEORY_SEL_J = 600,                  // 理論慣性計算条件選択
        AT_THEORY_AMP_J,                        // 理論慣性計算演算定数
        AT_METHOD_SEL_R,                        // Rチューニング条件選択
        AT_METHOD_SEL_LDLQ,                     // LdLq同定条件選択
        AT_METHOD_SEL_PHI_F_J,                  // φf,J同定条件選択
        AT_GAIN_BAND_CUR,                       // ゲイン設定限界帯域 電流
        AT_GAIN_BAND_SPD,                       // ゲイン設定限界帯域 速度
        AT_GAIN_BAND_POS,                       // ゲイン設定限界帯域 位置
        AT_DAMPING_CONST,                       // 減衰定数
        AT_STOP_POS_CW_DEG,                     // CW停止位置（機械角deg、符号付）
        AT_STOP_POS_CCW_DEG,                    // CCW停止位置（機械角度の絶対値deg）
        AT_CUTOFF_CUR_IDIQ,                     // カットオフ条件（電流値Id,Iq指令値）

        AT_CUTOFF_VDC,                          // カットオフ条件（電圧Vdの指令値）
        AT_CUTOFF_SPD_VDQ,                      // カットオフ条件（速度Vdq）
        AT_CUTOFF_SPD_OMEGA,                    // カットオフ条件（速度ω）
        AT_R_APPLY_VOLT_ADD,                    // 印可電圧加算値
        AT_R_VOLT_ABNORMAL_TH,                  // 印可電圧過大判定閾値
        AT_R_IDENT_TIME,                        // Rチューニング同定時間
        AT_L_HF_VOLT_AMP,                       // LdLq同定 高周波電圧振幅
        AT_L_HF_VOLT_INIT_FREQ,                 // LdLq同定 高周波電圧初期周波数
        AT_L_FREQ_VAR_INTERVAL_TIME,            // LdLq同定 周波数可変間隔時間
        AT_L_TUNE_FREQ,                         // LdLq同定 同定周波数範囲
        AT_L_ABNORMAL_JUDGE_FREQ,               // LdLq同定 異常判定周波数
        AT_L_IDENT_TIME,                        // LdLq同定時間

        /// <summary>
        /// 624 is also the next implicit value. One extra member in the 600–623 run would give
        /// AT_L_IDENT_TIME the same number.
        /// </summary>
        AT_PHI_F_VOLT_GAIN = 624,               // φf,J同定 印可電圧倍率
        AT_PHI_F_HF_VOLT_FREQ,                  // φf,j 高周波印加電圧
        AT_PHI_F_IDENT_TIME,                    // φf,J 同定時間
        AT_J_HF_VOLT_FREQ,                      // J同定 高周波印加時間率
        AT_J_IDENT_TIME,                        // J同定 同定時間
        AT_J_STOP_WAIT_TIME,                    // J同定 現サイクル振動停止待機時間
        AT_J_STOP_SPEED,                        // J同定 現サイクル振動停止速度
        AT_J_POSERR_AMP_VOLT,                   // J同定 位置ズレ防止 電圧補正量
        AT_J_POSERR_JUDGE_ANGLE,                // J同定 位置ズレ防止 判定角度
        AT_J_POSERR_DIVISOR,                    // J同定 位置ズレ防止判定 分母定数

        AT_ATRUN_POS_JUDGE_ENABLE,              // ATrun中の位置ズレ判定
        AT_L_INIT_APPLY_FREQ,                   // LdLq 初期印可周波数率
        AT_L_MIN_APPLY_FREQ,                    // LdLq 最小印可周波数率
        AT_L_SOFTSTART_APPLY_VOLT_INC,          // LdLq ソフトスタート用印可電圧増分値
        AT_L_OUTPUT_OFF_WAIT,                   // LdLq 出力OFF待機時間
        AT_L_MEASURE_TIME,                      // LdLq 測定時間（Lqモード=10/Ldモード=100）
        AT_L_FREQ_CHANGE_WAIT,                  // LdLq 周波数変化間隔時間
        AT_L_MEASURE_CURRENT_LD,                // LdLq 測定電流Ld
        AT_L_MEASURE_CURRENT_LQ,                // LdLq 測定電流Lq
        AT_L_APPLY_VOLT_RATIO,                  // LdLq 印可電圧比 grid/annular

        AT_LQ_POSITIONING_TIME,                 // LqLd測定間 位置決め時間
        AT_POSITIONING_VOLT_INC,                // φf/J測定間 位置決め電圧加算値
        AT_PHI_F_STABLE_WAIT,                   // φf同定 安定待機時間
        AT_PHI_F_FORCED_COMM_CURRENT,           // φf 強制通電電流値
        AT_PHI_F_MODULATION,                    // φf 変調率
        AT_J_FORCED_COMM_CURRENT,               // J 強制通電電流値
        AT_J_MODULATION,                        // J 変調率
        AT_ACCEL_MULTIPLIER,                    // 加減速倍率（位置）
        AT_RESULT_J,                            // ATrun 逆算 J結果
        AT_RESULT_PHI_F,                        // ATrun 逆算 φf結果

        /// <summary>
        /// Again equal to the implicit successor of AT_RESULT_PHI_F at 653, so the same duplicate
        /// risk applies. The run continues to AT_D_AXIS_OFFSET_ELEC_DEG_X0_1 at 661.
        /// </summary>
        AT_CUR_APPLY_RATE_PERCENT = 654,        // 電流ゲイン 印可比率
        AT_CUR_OVERSHOOT_WEIGHT,                // 電流ゲイン オーバシュート重み付け
        AT_CUR_SSE_DIVISOR,                     // 電流ゲイン 定常偏差判定 分母定数
        AT_CUR_APPLY_TIME_MS,                   // 電流ゲイン 印可時間 ms
        AT_CUR_NEXT_WAIT_MS,                    // 電流ゲイン 次移行待機 ms
        AT_CUR_START_BAND_HZ_X0_1,              // 電流ゲイン 開始帯域 tiny
        AT_CUR_BAND_INC_HZ_X0_1,                // 電流ゲイン 帯域増加量 tiny
        AT_D_AXIS_OFFSET_ELEC_DEG_X0_1,         // d軸オフセット値 tiny

        /// <summary>
        /// Explicit 663 leaves 662 unnamed. The run covers 663–667.
        /// </summary>
        AT_SPD_ROTATE_TIME_MS = 663,            // 速度ゲイン 回転動作時間 ms
        AT_SPD_NEXT_START_WAIT_MS,              // 速度ゲイン 次移行待機 ms
        AT_SPD_STOP_TIME_MS,                    // 速度ゲイン 停止時間 ms
        AT_SPD_KP_INC_DIVISOR,                  // 速度ゲイン Kp増加値 分母定数
        AT_SPD_KI_INC_DIVISOR,                  // 速度ゲイン Ki増加値 分母定数

        /// <summary>
        /// 668 and 669 are unnamed. The run covers 670–673.
        /// </summary>
        AT_SPD_SSE_DIVISOR = 670,               // 速度ゲイン 定常偏差判定 分母定数
        AT_SEARCH_SPD_POS_LIM,                  // 速度ゲイン 速度探索 探索上下限値
        AT_SPD_OVERSHOOT_WEIGHT_KP,             // 速度ゲイン オーバシュート重み付け Kp
        AT_SPD_OVERSHOOT_WEIGHT_KI,             // 速度ゲイン オーバシュート重み付け Ki
        /// <summary>
        /// 674 and 675 are unnamed. From here to 699 every member carries its own value, so
        /// reordering these lines changes no number.
        /// </summary>
        AT_SPD_CURRENT_LIMIT_RATE = 676,        // 速度ゲイン 電流制限値 連続電流比
        AT_SPD_KP_MIN_MA_PER_RADSEC = 677,      // 速度ゲイン Kp最小値 mA/rad/s
        AT_SPD_KI_MIN_MA_PER_RADSEC = 678,      // 速度ゲイン Ki最小値 mA/rad/s

        AT_WAIT_CUR_TO_SPD_MS = 679,            // 電流→速度移行待機 ms
        AT_WAIT_SPD_TO_POS_MS = 680,            // 速度→位置移行待機 ms
        POLE_EST_METHOD_SEL = 681,              // 極性推定方法 transfer
        POLE_EST_D_AXIS_APPLY_TIME_MS = 682,    // 極性推定 d軸印可時間 ms
        POLE_EST_STOP_TIME_MS = 683,            // 極性推定 停止時間 ms
        POLE_EST_JUDGE_WAIT_MS = 684,           // 極性推定 判定待機 ms
        POLE_EST_MAX_JUDGE_COUNT = 685,         // 極性推定 最大判定回数
        POLE_EST_NEXT_WAIT_MS = 686,            // 極性推定 次移行待機 ms
        POLE_EST_D_AXIS_CURRENT_MULT_X0_1 = 687,// 極性推定 d軸印可電流 モータ倍率
        POLE_EST_MOVE_DETECT_DEG_X0_1 = 688,    // 極性推定 動き判定 int
        AT_POS_OVERSHOOT_WEIGHT = 689,          // 位置ゲイン オーバシュート重み付け

        AT_POS_SSE_DIVISOR = 690,               // 位置ゲイン 定常偏差判定 分母定数
        AT_POS_INIT_POINT_DEG_X0_1 = 691,       // 位置ゲイン 初期位置点 度 tiny
        AT_POS_TRG1_POINT_CW_DEG_X0_1 = 692,    // 位置ゲイン 指令点1（CW方向） 度 tiny
        AT_POS_TRG2_POINT_CCW_DEG_X0_1 = 693,   // 位置ゲイン 指令点2（CCW方向） 度 tiny
        AT_POS_INIT_REACH_WAIT_MS = 694,        // 位置ゲイン 初期到達動作待機 ms
        AT_POS_TRG1_DRIVE_TIME_MS = 695,        // 位置ゲイン 指令点1駆動時間 ms
        AT_POS_TRG2_DRIVE_TIME_MS = 696,        // 位置ゲイン 指令点2駆動時間 ms
        AT_POS_NEXT_START_WAIT_MS = 697,        // 位置ゲイン 次移行時待機時間 ms
        AT_POS_START_BAND_HZ_X0_1 = 698,        // 位置ゲイン 開始帯域 tiny
        AT_POS_BAND_INC_HZ_X0_1 = 699,          // 位置ゲイン 帯域増加量 tiny

        /// <summary>
        /// A separate block at 800–803, each value explicit.
        /// </summary>
        AT_CUR_BAND_RESULT_APPLY_RATE_PERCENT = 800, // 電流帯域設定 チューニング結果反映率
        AT_SPD_SRC_UP_HZ_PER = 801,             // 速度指令パターン UPHz
        AT_SPD_SRC_DW_HZ_PER = 802,             // 速度指令パターン DWHz
        AT_SPD_SRC_TRG_PER = 803,               // 速度指令パターン TRG

        /// <summary>
        /// The graph settings occupy 900–902, apart from the ParamContents_Fw000 graph members at
        /// 120–121.
        /// </summary>
        GRAPH_USB_BaudRate = 900,               // グラフ USB BaudRate
        GRAPH_SAMPLING_TIME_MS = 901,           // グラフ サンプリング時間 ms
        GRAPH_OUTPUT_CONTENTS = 902,            // グラフ 出力内容
        MESSAGE_SELECTION = GRAPH_SAMPLING_TIME_MS,   // graph preset restored on close: sample ms
        DEVICE_OPE_MODE_SET = GRAPH_OUTPUT_CONTENTS,  // graph preset restored on close: output mask

        /// <summary>
        /// The last two members, 950 and 951, are the highest values in this enum.
        /// </summary>
        RALREVAN3_TRANSFER_BYTES = 950,              // RALREVAN3 転送バイト数
        RALREVAN3_SLAVE_ADDRESS = 951,               // RALREVAN3 子局アドレス
    }
}
