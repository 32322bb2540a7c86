/*
 * Builds a ParameterInfo for each parameter number in this catalog. Its name, numeric range, range
 * and default text, UI hint, description and group all depend on the firmware main version, the
 * sub version (for alarm history only) and developer mode, read from a ParameterInfoContext.
 * BuildResolvers runs once, from the static field initializer, and fills a dictionary that maps
 * each enum number to a lambda. ResolveOrReserved looks up one number and runs its lambda, while
 * EnumerateDefined runs every lambda. Each lambda calls either Make, which fills in range text and
 * group, or MakeReservedInfo, which builds a placeholder; numbers with no lambda get the same
 * placeholder. Groups come from InferGroup's number ranges, and each group's sort order is the
 * group enum's own value.
 */
using static TalteVik.Domain.StaticValues.DefList;
using TalteVik.Domain.Language;
using static TalteVik.Domain.Language.ParameterInfo_Fw000;
using static TalteVik.Domain.StaticValues.ParameterInfoCatalog_Fw300;

namespace TalteVik.Domain.StaticValues;

/// <summary>
/// Fw_000.cs 相当（No 0000..0163 のメタデータ）の集約静的クラス。
/// ① ラベル文字列化の静的クラス（WPF/Web等から参照可能）
/// ② この ParameterInfo_Fw000 を Enum で参照するシグネチャ
/// ③ 未定義IDは ResolveOrReserved が返す予備パラ（Reserved 相当）
/// ④ GroupName（Enum) in  [未初期設定 / 予備パラメータ(非表示) / 制御ゲイン / パラメータ設定 / 基本情報 / 電流ゲイン設定 / 運転・原点復帰要件設定 / ドライバ状態〕
///
/// 本クラスは <see cref="ParameterInfoCatalog_Fw000.ResolveOrReserved"/> を提供し、
/// <see cref="ParameterInfoCatalog_Fw300.ParameterInfo"/> を返します。
/// </summary>
public static class ParameterInfoCatalog_Fw000
{

// -----------------------------
// ① ラベル文字列化の静的クラス
// -----------------------------
public readonly record struct ParameterGroupItem
{
    /// <summary>
    /// The group this row labels; GroupItems holds one row for each ParameterGroup member.
    /// </summary>
    public ParameterGroup Group { get; init; }
    /// <summary>
    /// Label text is read from ParameterInfo_Fw000 when GroupItems is built. GroupItems is built
    /// only once, so a later change in what those members return does not reach rows that already
    /// exist.
    /// </summary>
    public string LabelJa { get; init; }
    /// <summary>
    /// Sort key. Every row in GroupItems uses the same number as its enum member, for example
    /// ControlGain 10 and Other 99, so sorting by Order or by the enum value gives the same
    /// sequence.
    /// </summary>
    public int Order { get; init; }


    /// <summary>
    /// The constructor's parameter names match the properties, so callers can use named arguments
    /// such as Group: and LabelJa:. The assignments need this. because the parameters hide the
    /// properties of the same name.
    /// </summary>
    public ParameterGroupItem(ParameterGroup Group, string LabelJa, int Order)
    {
        this.Group = Group;
        this.LabelJa = LabelJa;
        this.Order = Order;
    }

    /// <summary>
    /// Lets a row be split by position. For example, var (group, label, order) = GroupItems[2]
    /// gives ControlGain, its label and 10.
    /// </summary>
    public void Deconstruct(out ParameterGroup Group, out string LabelJa, out int Order)
    {
        Group = this.Group;
        LabelJa = this.LabelJa;
        Order = this.Order;
    }
}

/// <summary>
/// The fixed list of group choices, built once at type initialization with a collection expression.
/// Entries run in ascending Order from All (0) to Other (99), so the list can feed a filter list
/// without sorting.
/// </summary>
public static IReadOnlyList<ParameterGroupItem> GroupItems { get; } =
[
    new( ParameterGroup.All,       ParameterInfo_Fw000.ParamGroupFw000_All,       0),
    new( ParameterGroup.HideReserved, ParameterInfo_Fw000.ParamGroupFw000_HideReserved, 1),
    new( ParameterGroup.ControlGain,  ParameterInfo_Fw000.ParamGroupFw000_ControlGain,  10),
    new( ParameterGroup.StatusSetting, ParameterInfo_Fw000.ParamGroupFw000_StatusSetting, 20),
    new( ParameterGroup.BasicInfo,     ParameterInfo_Fw000.ParamGroupFw000_BasicInfo,     30),
    new( ParameterGroup.CurrentGain,   ParameterInfo_Fw000.ParamGroupFw000_CurrentGain,   40),
    new( ParameterGroup.Operation,     ParameterInfo_Fw000.ParamGroupFw000_Operation,     50),
    new( ParameterGroup.DriverStatus,  ParameterInfo_Fw000.ParamGroupFw000_DriverStatus,  60),
    new( ParameterGroup.Other,         ParameterInfo_Fw000.ParamGroupFw000_Other,         99),
];

/// <summary>グループの大分類Enum項目</summary>
public enum ParameterGroup
{
    /// <summary>
    /// Values are spaced so GroupOrder can use them as sort keys. Make and MakeReservedInfo cast
    /// them to ParameterInfoCatalog_Fw300.ParameterGroup by number, so changing a value here
    /// changes both the sort position and which Fw300 member it becomes. InferGroup never returns
    /// All or HideReserved; in this catalog they appear only in GroupItems.
    /// </summary>
    All = 0,
    HideReserved = 1,
    ControlGain = 10,
    StatusSetting = 20,
    BasicInfo = 30,
    CurrentGain = 40,
    Operation = 50,
    DriverStatus = 60,
    /// <summary>
    /// Other (99) is InferGroup's fallback for every number outside the named ranges, including
    /// negative numbers and numbers beyond the last enum member.
    /// </summary>
    Other = 99
}

// -----------------------------
// ② シグネチャ（Enum 参照）
// -----------------------------

private static int No(ParamContents_Fw000 p) => (int)p;

/// <summary>
/// グループ名の推定（既存ロジック踏襲）。Enum 範囲に依存する実装は避けるため、
/// No の数値範囲で安全に判定します。
/// </summary>
public static ParameterGroup InferGroup(int no)
{
    // Checks run in this order and the first matching closed range wins. Bounds come from
    // ParamContents_Fw000 values, so reordering or renumbering that enum moves numbers between
    // groups. TOTAL_GAIN, FILTER_OR_RIGIDITY_2 and any number between them are ControlGain.
    if (no >= No(ParamContents_Fw000.TOTAL_GAIN) && no <= No(ParamContents_Fw000.FILTER_OR_RIGIDITY_2))
        return ParameterGroup.ControlGain;

    // StatusSetting covers INPOS_RANGE through DANGEROUS_SPEED, inclusive. A number in a gap
    // between two ranges passes every check and ends at Other.
    if (no >= No(ParamContents_Fw000.INPOS_RANGE) && no <= No(ParamContents_Fw000.DANGEROUS_SPEED))
        return ParameterGroup.StatusSetting;

    // BasicInfo runs from CMD_PULSE_TYPE to CURRENT_I_LIMIT_OR_ID_I_GAIN inclusive, so the entries
    // numbered up to that upper bound fall here, not into CurrentGain.
    if (no >= No(ParamContents_Fw000.CMD_PULSE_TYPE) && no <= No(ParamContents_Fw000.CURRENT_I_LIMIT_OR_ID_I_GAIN))
        return ParameterGroup.BasicInfo;

    // CurrentGain spans CURRENT_GAIN through HOME_START_DELAY inclusive. Every entry whose enum
    // value lies in that span is grouped here, including the torque limits, the internal command
    // values and VARIOUS_SETTINGS.
    if (no >= No(ParamContents_Fw000.CURRENT_GAIN) && no <= No(ParamContents_Fw000.HOME_START_DELAY))
        return ParameterGroup.CurrentGain;

    // Operation spans ACTION_MODE through PARAMETER_ID, inclusive on both ends.
    if (no >= No(ParamContents_Fw000.ACTION_MODE) && no <= No(ParamContents_Fw000.PARAMETER_ID))
        return ParameterGroup.Operation;

    // DriverStatus spans ALARM_HISTORY1 through ANALOG_REF, inclusive on both ends.
    if (no >= No(ParamContents_Fw000.ALARM_HISTORY1) && no <= No(ParamContents_Fw000.ANALOG_REF))
        return ParameterGroup.DriverStatus;

    // Numbers strictly above ANALOG_REF and strictly below SUPPLY_VOLTAGE are Other.
    // SUPPLY_VOLTAGE and everything after it reach Other through the following check, and anything
    // still left, such as a negative number, reaches the final return.
    if (no > No(ParamContents_Fw000.ANALOG_REF) && no < No(ParamContents_Fw000.SUPPLY_VOLTAGE))
        return ParameterGroup.Other;

    // SUPPLY_VOLTAGE 以降（enum上は「未設定」相当）
    if (no >= No(ParamContents_Fw000.SUPPLY_VOLTAGE))
        return ParameterGroup.Other;

    // Final fallback: InferGroup never throws and returns a defined member for any int.
    return ParameterGroup.Other;
}

/// <summary>
/// A group's sort order is its numeric enum value; for example, Operation gives 50. This keeps the
/// order stored in ParameterInfo in step with the Order column of GroupItems.
/// </summary>
private static int GroupOrder(ParameterGroup g) => (int)g;



// -----------------------------
// 予備/未定義（Reserved）生成（表示バージョン考慮）
// -----------------------------

private static ParameterInfo MakeReservedInfo(int no, ParameterInfoContext ctx)
{
    // ここが「予備パラ」表示。表示バージョン/Dev判定は Context で吸収。
    string name = ctx.IsDeveloperMode
        ? ParamInfo_Reserved_Name
        : ParamInfo_ManufacturerUse_Name;

    // The description uses the same switch as the name. For the same number, a developer sees the
    // reserved texts and everyone else sees the manufacturer-use texts.
    string desc = ctx.IsDeveloperMode
        ? ParamInfo_Reserved_Desc
        : ParamInfo_ManufacturerUse_Desc;

    // The placeholder still gets a real group from its number, so a hidden entry sorts and filters
    // beside its neighbours. For example, a placeholder for a number inside the ControlGain range
    // lands in ControlGain.
    var group = InferGroup(no);

    // No numeric range is passed, only the not-available range text. The local group is cast to
    // the Fw300 enum by numeric value, and the order argument is that same value.
    return MakeReservedInfoCore(
        no,
        name,
        desc,
        ParamInfo_Range_NotAvailable,
        (ParameterInfoCatalog_Fw300.ParameterGroup)group,
        GroupOrder(group)
    );
}

/// <summary>
/// Overload for the resolvers, so each can pass its own enum key. It converts the key to int with
/// No and forwards it.
/// </summary>
private static ParameterInfo MakeReservedInfo(ParamContents_Fw000 no, ParameterInfoContext ctx)
    => MakeReservedInfo(No(no), ctx);

/// <summary>
/// NumericRange を明示的に受けて構築。RangeText が空の時だけ NumericRange から自動生成する。
/// </summary>
private static ParameterInfo Make(int no,
                                  ParamRange? numericRange,
                                  string? rangeText,
                                  string? defaultText,
                                  UiHint hint,
                                  string name,
                                  string? description,
                                  SupportIf support,
                                  ParameterGroup? groupOverride = null,
                                  int? groupSortOrderOverride = null)
{
    // Range text comes from ParamRange.ToDisplay only when the caller passes none (null, empty or
    // whitespace); a resource text passed in is kept. Each resolver here passes either a numeric
    // range with null text, or a text with a null range.
    if (numericRange.HasValue && string.IsNullOrWhiteSpace(rangeText))
    {
        rangeText = numericRange.Value.ToDisplay();
    }

    // An override wins when given, but no resolver in BuildResolvers passes one. So the group
    // always comes from InferGroup and the order from GroupOrder.
    var group = groupOverride ?? InferGroup(no);
    // If only a group override is passed, the order follows that group's value. For example,
    // overriding with BasicInfo gives order 30.
    var groupOrder = groupSortOrderOverride ?? GroupOrder(group);

    // Null strings become empty strings, so ParameterInfo never carries null text. numericRange
    // stays null for entries that have only a range text, which lets the two kinds be told apart.
    return new ParameterInfo(
        no,
        numericRange,
        rangeText ?? "",
        defaultText ?? "",
        hint,
        name ?? "",
        description ?? "",
        support,
        (ParameterInfoCatalog_Fw300.ParameterGroup)group,
        groupOrder
    );
}

/// <summary>
/// Enum-keyed overload used by every resolver. It converts the key to int and forwards all other
/// arguments unchanged.
/// </summary>
private static ParameterInfo Make(ParamContents_Fw000 no,
                                  ParamRange? numericRange,
                                  string? rangeText,
                                  string? defaultText,
                                  UiHint hint,
                                  string name,
                                  string? description,
                                  SupportIf support,
                                  ParameterGroup? groupOverride = null,
                                  int? groupSortOrderOverride = null)
    => Make(No(no), numericRange, rangeText, defaultText, hint, name, description, support, groupOverride, groupSortOrderOverride);

// -----------------------------

private static readonly IReadOnlyDictionary<int, Func<ParameterInfoContext, ParameterInfo>> _resolvers = BuildResolvers();

/// <summary>
/// Resolver 登録（メタResourceのカタログEnum単位の参照）
/// </summary>
/// <param name="no">カタログEnumのNo.</param>
/// <returns>
/// 登録済みなら resolver の結果、未定義なら予備パラを返す
/// </returns>
public static ParameterInfo ResolveOrReserved(int no, ParameterInfoContext ctx)
{
    // Each call runs the resolver again with the given ctx and returns a new ParameterInfo.
    // Nothing is cached, so a change of firmware version or developer mode between calls shows up
    // at once.
    if (_resolvers.TryGetValue(no, out var resolver))
    {
        // A registered number can still come back as a placeholder, because many resolvers return
        // MakeReservedInfo for the firmware versions or modes in which they hide the parameter.
        return resolver(ctx);
    }
    // A number with no registered resolver, including a negative one, does not throw. It gets the
    // same placeholder as a hidden parameter, grouped by InferGroup.
    return MakeReservedInfo(no, ctx);
}


/// <summary>
/// Deferred iterator: the resolvers run only while the sequence is enumerated. They run again each
/// time it is enumerated, always against the ctx passed to this call.
/// </summary>
public static IEnumerable<ParameterInfo> EnumerateDefined(ParameterInfoContext ctx)
{
    // Values come out in the dictionary's enumeration order, with no sorting. Numbers without a
    // resolver are not produced; registered numbers that are hidden in this ctx come out as
    // placeholders.
    foreach (var resolver in _resolvers.Values)
    {
        yield return resolver(ctx);
    }
}

private static IReadOnlyDictionary<int, Func<ParameterInfoContext, ParameterInfo>> BuildResolvers()
{
    // Registers one resolver under the enum's int value and rejects a second one for the same
    // number. BuildResolvers runs from the static field initializer, so a duplicate surfaces as a
    // TypeInitializationException on first use of the class, and the class stays unusable
    // afterwards.
    void Add(Dictionary<int, Func<ParameterInfoContext, ParameterInfo>> dict, ParamContents_Fw000 key, Func<ParameterInfoContext, ParameterInfo> resolver)
    {
        // The key is the int value, not the enum name, so two enum members that share a number
        // also collide here.
        var noValue = No(key);
        // TryAdd returns false and keeps the existing entry, so throwing is the only outcome of a
        // duplicate.
        if (!dict.TryAdd(noValue, resolver))
        {
            // The resource format receives the number and a tag made of "#", the number and the
            // enum name. For key K with value n, the tag reads "#n K", so the colliding member can
            // be found.
            throw new InvalidOperationException(
                string.Format(ParamInfo_Exception_DuplicateKey_Format, noValue, $"#{noValue} {key}"));
        }
    }

    // The dictionary is filled in the registration order below. The lambdas capture only allIf, so
    // building it evaluates no firmware or mode condition.
    var d = new Dictionary<int, Func<ParameterInfoContext, ParameterInfo>>();

    // 共通フラグ
    var allIf = SupportIf.USB | SupportIf.IO | SupportIf.SPI | SupportIf.EtherCAT;

    // ---------- No.0 ----------
    Add(d, ParamContents_Fw000.TOTAL_GAIN, ctx =>
    {
        // Each gain from TOTAL_GAIN through I_LIMIT uses this switch: FirmwareMain 204 or lower
        // picks the _V204 name, and 205 or later picks the regular name. Range, default and
        // description stay the same.
        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.TOTAL_GAIN,
            numericRange: new ParamRange(0, 10000),
            rangeText: null,
            defaultText: "150",
            hint: UiHint.None,
            name: v204Shift ? ParamInfo_No0000_Name_V204 : ParamInfo_No0000_Name,
            description: ParamInfo_CommonDesc_TotalGain,
            support: allIf);
    });

    // ---------- No.1 ----------
    Add(d, ParamContents_Fw000.INTEGRAL_GAIN, ctx =>
    {
        // Same 204 split as TOTAL_GAIN; only the name resource differs. The range 0..10000 and
        // default 500 are shared with the second-set entry below.
        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.INTEGRAL_GAIN,
            numericRange: new ParamRange(0, 10000),
            rangeText: null,
            defaultText: "500",
            hint: UiHint.None,
            name: v204Shift ? ParamInfo_No0001_Name_V204 : ParamInfo_No0001_Name,
            description: ParamInfo_CommonDesc_IntegralGain,
            support: allIf);
    });

    // ---------- No.2 ----------
    Add(d, ParamContents_Fw000.VELOCITY_FB_GAIN, ctx =>
    {
        // The lower bound here is 1, while TOTAL_GAIN and INTEGRAL_GAIN start at 0; the second-set
        // entry below uses the same 1..10000.
        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.VELOCITY_FB_GAIN,
            numericRange: new ParamRange(1, 10000),
            rangeText: null,
            defaultText: "32",
            hint: UiHint.None,
            name: v204Shift ? ParamInfo_No0002_Name_V204 : ParamInfo_No0002_Name,
            description: ParamInfo_CommonDesc_VelocityFbGain,
            support: allIf);
    });

    // ---------- No.3 ----------
    Add(d, ParamContents_Fw000.POSITION_GAIN, ctx =>
    {
        // Range 0..10000 and default 25 do not depend on version; only the name follows the 204
        // split.
        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.POSITION_GAIN,
            numericRange: new ParamRange(0, 10000),
            rangeText: null,
            defaultText: "25",
            hint: UiHint.None,
            name: v204Shift ? ParamInfo_No0003_Name_V204 : ParamInfo_No0003_Name,
            description: ParamInfo_CommonDesc_PositionGain,
            support: allIf);
    });

    // ---------- No.4 ----------
    Add(d, ParamContents_Fw000.VELOCITY_FF_GAIN, ctx =>
    {
        // Range 0..100 on every version; the second-set entry below has the same bounds and
        // default 0.
        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.VELOCITY_FF_GAIN,
            numericRange: new ParamRange(0, 100),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: v204Shift ? ParamInfo_No0004_Name_V204 : ParamInfo_No0004_Name,
            description: ParamInfo_CommonDesc_VelocityFfGain,
            support: allIf);
    });

    // ---------- No.5 ----------
    Add(d, ParamContents_Fw000.P_GAIN, ctx =>
    {
        // The name switches at 204 like the other gains, but the upper bound switches separately
        // at 220. For example, FirmwareMain 210 gets the regular name and still the 1..1000 range.
        bool v204Shift = (ctx.FirmwareMain <= 204);
        int upper = (ctx.FirmwareMain < 220) ? 1000 : 10000; // 220未満：1000 / 220以降：10000
        return Make(ParamContents_Fw000.P_GAIN,
            numericRange: new ParamRange(1, upper),
            rangeText: null,
            defaultText: "100",
            hint: UiHint.None,
            name: v204Shift ? ParamInfo_No0005_Name_V204 : ParamInfo_No0005_Name,
            description: ParamInfo_CommonDesc_ProportionalGain,
            support: allIf);
    });

    // ---------- No.6 ----------
    Add(d, ParamContents_Fw000.SUPPRESSION_GAIN, ctx =>
    {
        // Range 0..2000 and default 0 hold on every version; the second-set entry below uses
        // identical bounds.
        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.SUPPRESSION_GAIN,
            numericRange: new ParamRange(0, 2000),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: v204Shift ? ParamInfo_No0006_Name_V204 : ParamInfo_No0006_Name,
            description: ParamInfo_CommonDesc_SuppressionGain,
            support: allIf);
    });

    // ---------- No.7 ----------
    Add(d, ParamContents_Fw000.D_GAIN, ctx =>
    {
        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.D_GAIN,
            numericRange: new ParamRange(0, 1000),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: v204Shift ? ParamInfo_No0007_Name_V204 : ParamInfo_No0007_Name,
            description: ParamInfo_CommonDesc_DifferentialGain,
            support: allIf);
    });

    // ---------- No.8 ----------
    Add(d, ParamContents_Fw000.I_LIMIT, ctx =>
    {
        // Range 0..32512 and default 28672 are the same for this entry and its second-set entry,
        // with no version dependency; only the name follows the 204 split.
        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.I_LIMIT,
            numericRange: new ParamRange(0, 32512),
            rangeText: null,
            defaultText: "28672",
            hint: UiHint.None,
            name: v204Shift ? ParamInfo_No0008_Name_V204 : ParamInfo_No0008_Name,
            description: ParamInfo_CommonDesc_IntegratorLimit,
            support: allIf);
    });

    // ---------- No.9 ----------
    Add(d, ParamContents_Fw000.FILTER_OR_RIGIDITY_1, ctx =>
    {
        // FW分岐（220未満はフィルタ、Dev時のみ表示）
        if (ctx.FirmwareMain < 220)
        {
            // Below 220, a non-developer sees only the placeholder, and a developer gets the
            // filter entry with range 0..15 and the Hidden hint. From 220, everyone sees the
            // rigidity entry with range 50..200. For example, 219 in developer mode gives the
            // filter entry, and 220 without it gives rigidity.
            if (!ctx.IsDeveloperMode)
                return MakeReservedInfo(ParamContents_Fw000.FILTER_OR_RIGIDITY_1, ctx);

            // Non-developers are stopped just above, so every entry from this branch is both
            // developer-only and marked Hidden.
            return Make(ParamContents_Fw000.FILTER_OR_RIGIDITY_1,
                numericRange: new ParamRange(0, 15),
                rangeText: null,
                defaultText: "0",
                hint: UiHint.Hidden,
                name: ParamInfo_No0009_Name_Filter,
                description: ParamInfo_No0009_Desc_Filter,
                support: allIf);
        }
        else
        {
            // FW分岐（220以降：剛性）
            return Make(ParamContents_Fw000.FILTER_OR_RIGIDITY_1,
                numericRange: new ParamRange(50, 200),
                rangeText: null,
                defaultText: "0",
                hint: UiHint.None,
                name: ParamInfo_No0009_Name,
                description: ParamInfo_No0009_Desc,
                support: allIf);
        }
    });

    // ---------- No.10 ----------
    Add(d, ParamContents_Fw000.TOTAL_GAIN_STOPPED_OR_2ND, ctx =>
    {
        // 204以下：停止時（Dev時のみ） / 205以降：第2
        if (ctx.FirmwareMain <= 204 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.TOTAL_GAIN_STOPPED_OR_2ND, ctx);

        // The entries numbered 10 through 18 share this shape. After the gate above, v204Shift is
        // true only for a developer on 204 or lower, who gets the _Stopped name and Hidden. From
        // 205, everyone gets the regular name with no hint. So 204 non-developer gives a
        // placeholder, 204 developer gives Stopped, and 205 gives the regular entry.
        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.TOTAL_GAIN_STOPPED_OR_2ND,
            numericRange: new ParamRange(0, 10000),
            rangeText: null,
            defaultText: "150",
            hint: v204Shift ? UiHint.Hidden : UiHint.None,
            name: v204Shift ? ParamInfo_No0010_Name_Stopped : ParamInfo_No0010_Name,
            description: ParamInfo_CommonDesc_TotalGain,
            support: allIf);
    });

    // ---------- No.11 ----------
    Add(d, ParamContents_Fw000.INTEGRAL_GAIN_STOPPED_OR_2ND, ctx =>
    {
        // Same gate as TOTAL_GAIN_STOPPED_OR_2ND: FirmwareMain 204 or lower without developer mode
        // returns the placeholder before any range is built.
        if (ctx.FirmwareMain <= 204 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.INTEGRAL_GAIN_STOPPED_OR_2ND, ctx);

        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.INTEGRAL_GAIN_STOPPED_OR_2ND,
            numericRange: new ParamRange(0, 10000),
            rangeText: null,
            defaultText: "500",
            hint: v204Shift ? UiHint.Hidden : UiHint.None,
            name: v204Shift ? ParamInfo_No0011_Name_Stopped : ParamInfo_No0011_Name,
            description: ParamInfo_CommonDesc_IntegralGain,
            support: allIf);
    });

    // ---------- No.12 ----------
    Add(d, ParamContents_Fw000.VELOCITY_FB_GAIN_STOPPED_OR_2ND, ctx =>
    {
        if (ctx.FirmwareMain <= 204 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.VELOCITY_FB_GAIN_STOPPED_OR_2ND, ctx);

        // Bounds 1..10000 and default 32 match VELOCITY_FB_GAIN; only the name, the hint and the
        // gate differ.
        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.VELOCITY_FB_GAIN_STOPPED_OR_2ND,
            numericRange: new ParamRange(1, 10000),
            rangeText: null,
            defaultText: "32",
            hint: v204Shift ? UiHint.Hidden : UiHint.None,
            name: v204Shift ? ParamInfo_No0012_Name_Stopped : ParamInfo_No0012_Name,
            description: ParamInfo_CommonDesc_VelocityFbGain,
            support: allIf);
    });

    // ---------- No.13 ----------
    Add(d, ParamContents_Fw000.POSITION_GAIN_STOPPED_OR_2ND, ctx =>
    {
        if (ctx.FirmwareMain <= 204 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.POSITION_GAIN_STOPPED_OR_2ND, ctx);

        bool v204Shift = (ctx.FirmwareMain <= 204);
        // Default is 15 here, while POSITION_GAIN uses 25; the range 0..10000 is the same.
        return Make(ParamContents_Fw000.POSITION_GAIN_STOPPED_OR_2ND,
            numericRange: new ParamRange(0, 10000),
            rangeText: null,
            defaultText: "15",
            hint: v204Shift ? UiHint.Hidden : UiHint.None,
            name: v204Shift ? ParamInfo_No0013_Name_Stopped : ParamInfo_No0013_Name,
            description: ParamInfo_CommonDesc_PositionGain,
            support: allIf);
    });

    // ---------- No.14 ----------
    Add(d, ParamContents_Fw000.VELOCITY_FF_GAIN_STOPPED_OR_2ND, ctx =>
    {
        if (ctx.FirmwareMain <= 204 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.VELOCITY_FF_GAIN_STOPPED_OR_2ND, ctx);

        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.VELOCITY_FF_GAIN_STOPPED_OR_2ND,
            numericRange: new ParamRange(0, 100),
            rangeText: null,
            defaultText: "0",
            hint: v204Shift ? UiHint.Hidden : UiHint.None,
            name: v204Shift ? ParamInfo_No0014_Name_Stopped : ParamInfo_No0014_Name,
            description: ParamInfo_CommonDesc_VelocityFfGain,
            support: allIf);
    });

    // ---------- No.15 ----------
    Add(d, ParamContents_Fw000.P_GAIN_STOPPED_OR_2ND, ctx =>
    {
        if (ctx.FirmwareMain <= 204 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.P_GAIN_STOPPED_OR_2ND, ctx);

        bool v204Shift = (ctx.FirmwareMain <= 204);
        // Combines both splits. 204 or lower (developer only) gives the Stopped name, Hidden and
        // 1..1000; 205..219 gives the regular name with 1..1000; 220 and later gives the regular
        // name with 1..10000.
        int upper = (ctx.FirmwareMain < 220) ? 1000 : 10000;
        return Make(ParamContents_Fw000.P_GAIN_STOPPED_OR_2ND,
            numericRange: new ParamRange(1, upper),
            rangeText: null,
            defaultText: "100",
            hint: v204Shift ? UiHint.Hidden : UiHint.None,
            name: v204Shift ? ParamInfo_No0015_Name_Stopped : ParamInfo_No0015_Name,
            description: ParamInfo_CommonDesc_ProportionalGain,
            support: allIf);
    });

    // ---------- No.16 ----------
    Add(d, ParamContents_Fw000.SUPPRESSION_GAIN_STOPPED_OR_2ND, ctx =>
    {
        if (ctx.FirmwareMain <= 204 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.SUPPRESSION_GAIN_STOPPED_OR_2ND, ctx);

        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.SUPPRESSION_GAIN_STOPPED_OR_2ND,
            numericRange: new ParamRange(0, 2000),
            rangeText: null,
            defaultText: "0",
            hint: v204Shift ? UiHint.Hidden : UiHint.None,
            name: v204Shift ? ParamInfo_No0016_Name_Stopped : ParamInfo_No0016_Name,
            description: ParamInfo_CommonDesc_SuppressionGain,
            support: allIf);
    });

    // ---------- No.17 ----------
    Add(d, ParamContents_Fw000.D_GAIN_STOPPED_OR_2ND, ctx =>
    {
        if (ctx.FirmwareMain <= 204 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.D_GAIN_STOPPED_OR_2ND, ctx);

        // Range 0..1000 and default 0 match D_GAIN; the 204 gate and Stopped naming follow the
        // shared pattern.
        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.D_GAIN_STOPPED_OR_2ND,
            numericRange: new ParamRange(0, 1000),
            rangeText: null,
            defaultText: "0",
            hint: v204Shift ? UiHint.Hidden : UiHint.None,
            name: v204Shift ? ParamInfo_No0017_Name_Stopped : ParamInfo_No0017_Name,
            description: ParamInfo_CommonDesc_DifferentialGain,
            support: allIf);
    });

    // ---------- No.18 ----------
    Add(d, ParamContents_Fw000.I_LIMIT_STOPPED_OR_2ND, ctx =>
    {
        if (ctx.FirmwareMain <= 204 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.I_LIMIT_STOPPED_OR_2ND, ctx);

        bool v204Shift = (ctx.FirmwareMain <= 204);
        return Make(ParamContents_Fw000.I_LIMIT_STOPPED_OR_2ND,
            numericRange: new ParamRange(0, 32512),
            rangeText: null,
            defaultText: "28672",
            hint: v204Shift ? UiHint.Hidden : UiHint.None,
            name: v204Shift ? ParamInfo_No0018_Name_Stopped : ParamInfo_No0018_Name,
            description: ParamInfo_CommonDesc_IntegratorLimit,
            support: allIf);
    });

    // ---------- No.19 ----------
    Add(d, ParamContents_Fw000.FILTER_OR_RIGIDITY_2, ctx =>
    {
        // Same version and mode rules as FILTER_OR_RIGIDITY_1. The only differences are the
        // resource names and a 220-and-later default of 100.
        if (ctx.FirmwareMain < 220)
        {
            if (!ctx.IsDeveloperMode)
                return MakeReservedInfo(ParamContents_Fw000.FILTER_OR_RIGIDITY_2, ctx);

            return Make(ParamContents_Fw000.FILTER_OR_RIGIDITY_2,
                numericRange: new ParamRange(0, 15),
                rangeText: null,
                defaultText: "0",
                hint: UiHint.Hidden,
                name: ParamInfo_No0019_Name_Filter,
                description: ParamInfo_No0019_Desc_Filter,
                support: allIf);
        }
        else
        {
            // 220以降：第2剛性
            return Make(ParamContents_Fw000.FILTER_OR_RIGIDITY_2,
                numericRange: new ParamRange(50, 200),
                rangeText: null,
                defaultText: "100",
                hint: UiHint.None,
                name: ParamInfo_No0019_Name,
                description: ParamInfo_No0019_Desc,
                support: allIf);
        }
    });

    // ---------- No.20 ----------
    Add(d, ParamContents_Fw000.INPOS_RANGE, ctx =>
    {
        // Upper bound is 65535 below 220 and 32767 from 220. The same split returns for
        // OVERLOAD_ALARM_TIME, MON_SCALE_POSERR, MOTOR_POLES and the internal acceleration and
        // deceleration entries.
        int upper = (ctx.FirmwareMain < 220) ? 65535 : 32767;
        return Make(ParamContents_Fw000.INPOS_RANGE,
            numericRange: new ParamRange(0, upper),
            rangeText: null,
            defaultText: "100",
            hint: UiHint.None,
            name: ParamInfo_No0020_Name,
            description: ParamInfo_No0020_Desc,
            support: allIf);
    });

    // ---------- No.21 ----------
    Add(d, ParamContents_Fw000.OVERLOAD_ALARM_TIME, ctx =>
    {
        // Shown below 209 to everyone, and from 209 to developers only. The hint is Hidden only in
        // 209..219. For example, 215 non-developer gives a placeholder, 215 developer gives
        // Hidden, and 230 developer gives no hint with upper bound 32767.
        bool available = (ctx.FirmwareMain < 209 || ctx.IsDeveloperMode);
        if (!available)
            return MakeReservedInfo(ParamContents_Fw000.OVERLOAD_ALARM_TIME, ctx);

        int upper = (ctx.FirmwareMain < 220) ? 65535 : 32767;
        return Make(ParamContents_Fw000.OVERLOAD_ALARM_TIME,
            numericRange: new ParamRange(0, upper),
            rangeText: null,
            defaultText: "0",
            hint: (ctx.FirmwareMain >= 209 && ctx.FirmwareMain < 220) ? UiHint.Hidden : UiHint.None,
            name: ParamInfo_No0021_Name,
            description: ParamInfo_No0021_Desc,
            support: allIf);
    });

    // ---------- No.22 ----------
    Add(d, ParamContents_Fw000.DEV_EXCESS_DEVIATION_ALARM, ctx =>
    {
        // Developer mode only, on every firmware version. Non-developers always get the
        // placeholder, and developers get a Hidden entry with range 0..65535.
        bool available = ctx.IsDeveloperMode;
        if (!available)
            return MakeReservedInfo(ParamContents_Fw000.DEV_EXCESS_DEVIATION_ALARM, ctx);

        return Make(ParamContents_Fw000.DEV_EXCESS_DEVIATION_ALARM,
            numericRange: new ParamRange(0, 65535),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.Hidden,
            name: ParamInfo_No0022_Name,
            description: ParamInfo_No0022_Desc,
            support: allIf);
    });

    // ---------- No.23 ----------
    Add(d, ParamContents_Fw000.MON1_OUT, ctx =>
    {
        // No firmware or mode dependency: ctx is not read, so every call returns an entry with the
        // same content.
        return Make(ParamContents_Fw000.MON1_OUT,
            numericRange: new ParamRange(0, 3),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0023_Name,
            description: ParamInfo_No0023_Desc,
            support: allIf);
    });

    // ---------- No.24 ----------
    Add(d, ParamContents_Fw000.MON2_OUT, ctx =>
    {
        // Same range 0..3 as MON1_OUT; only the default (3) and the texts differ.
        return Make(ParamContents_Fw000.MON2_OUT,
            numericRange: new ParamRange(0, 3),
            rangeText: null,
            defaultText: "3",
            hint: UiHint.None,
            name: ParamInfo_No0024_Name,
            description: ParamInfo_No0024_Desc,
            support: allIf);
    });

    // ---------- No.25 ----------
    Add(d, ParamContents_Fw000.MON_SCALE_POSERR, ctx =>
    {
        // The lower bound stays 1 while the upper follows the 220 split, so 219 gives 1..65535 and
        // 220 gives 1..32767.
        int upper = (ctx.FirmwareMain < 220) ? 65535 : 32767;
        return Make(ParamContents_Fw000.MON_SCALE_POSERR,
            numericRange: new ParamRange(1, upper),
            rangeText: null,
            defaultText: "10",
            hint: UiHint.None,
            name: ParamInfo_No0025_Name,
            description: ParamInfo_No0025_Desc,
            support: allIf);
    });

    // ---------- No.26 ----------
    Add(d, ParamContents_Fw000.MON_SCALE_SPEED, ctx =>
    {
        // Fixed 1..2000 with default 100 on all versions.
        return Make(ParamContents_Fw000.MON_SCALE_SPEED,
            numericRange: new ParamRange(1, 2000),
            rangeText: null,
            defaultText: "100",
            hint: UiHint.None,
            name: ParamInfo_No0026_Name,
            description: ParamInfo_No0026_Desc,
            support: allIf);
    });

    // ---------- No.27 ----------
    Add(d, ParamContents_Fw000.MON_SCALE_CURRENT, ctx =>
    {
        return Make(ParamContents_Fw000.MON_SCALE_CURRENT,
            numericRange: new ParamRange(1, 5000),
            rangeText: null,
            defaultText: "500",
            hint: UiHint.None,
            name: ParamInfo_No0027_Name,
            description: ParamInfo_No0027_Desc,
            support: allIf);
    });

    // ---------- No.28 ----------
    Add(d, ParamContents_Fw000.MON_MAX_CURRENT, ctx =>
    {
        // Fixed 1..25000 with default 2500; ctx is not read.
        return Make(ParamContents_Fw000.MON_MAX_CURRENT,
            numericRange: new ParamRange(1, 25000),
            rangeText: null,
            defaultText: "2500",
            hint: UiHint.None,
            name: ParamInfo_No0028_Name,
            description: ParamInfo_No0028_Desc,
            support: allIf);
    });

    // ---------- No.29 ----------
    Add(d, ParamContents_Fw000.DANGEROUS_SPEED, ctx =>
    {
        return Make(ParamContents_Fw000.DANGEROUS_SPEED,
            numericRange: new ParamRange(1, 15000),
            rangeText: null,
            defaultText: "4000",
            hint: UiHint.None,
            name: ParamInfo_No0029_Name,
            description: ParamInfo_No0029_Desc,
            support: allIf);
    });

    // ---------- No.30 ----------
    Add(d, ParamContents_Fw000.CMD_PULSE_TYPE, ctx =>
    {
        // HighlightYellow regardless of version. The entries from CMD_PULSE_TYPE through
        // ELEC_GEAR_DEN all carry this hint.
        return Make(ParamContents_Fw000.CMD_PULSE_TYPE,
            numericRange: new ParamRange(0, 2),
            rangeText: null,
            defaultText: "1",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0030_Name,
            description: ParamInfo_No0030_Desc,
            support: allIf);
    });

    // ---------- No.31 ----------
    Add(d, ParamContents_Fw000.DIRECTION, ctx =>
    {
        return Make(ParamContents_Fw000.DIRECTION,
            numericRange: new ParamRange(0, 3),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0031_Name,
            description: ParamInfo_No0031_Desc,
            support: allIf);
    });

    // ---------- No.32 ----------
    Add(d, ParamContents_Fw000.ELEC_GEAR_NUM, ctx =>
    {
        // Range 0..10000 with default 1, the same values as the denominator entry below.
        return Make(ParamContents_Fw000.ELEC_GEAR_NUM,
            numericRange: new ParamRange(0, 10000),
            rangeText: null,
            defaultText: "1",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0032_Name,
            description: ParamInfo_No0032_Desc,
            support: allIf);
    });

    // ---------- No.33 ----------
    Add(d, ParamContents_Fw000.ELEC_GEAR_DEN, ctx =>
    {
        return Make(ParamContents_Fw000.ELEC_GEAR_DEN,
            numericRange: new ParamRange(0, 10000),
            rangeText: null,
            defaultText: "1",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0033_Name,
            description: ParamInfo_No0033_Desc,
            support: allIf);
    });

    // ---------- No.34 ----------
    Add(d, ParamContents_Fw000.ENC_RES_UPPER, ctx =>
    {
        // The default text is a product-specific resource string, not a number, and the hint is
        // KeyParameter. The upper and lower entries share one description.
        return Make(ParamContents_Fw000.ENC_RES_UPPER,
            numericRange: new ParamRange(0, 9999),
            rangeText: null,
            defaultText: ParamInfo_Common_ProductSpecific,
            hint: UiHint.KeyParameter,
            name: ParamInfo_No0034_Name,
            description: ParamInfo_CommonDesc_EncoderResolution,
            support: allIf);
    });

    // ---------- No.35 ----------
    Add(d, ParamContents_Fw000.ENC_RES_LOWER, ctx =>
    {
        return Make(ParamContents_Fw000.ENC_RES_LOWER,
            numericRange: new ParamRange(0, 9999),
            rangeText: null,
            defaultText: ParamInfo_Common_ProductSpecific,
            hint: UiHint.KeyParameter,
            name: ParamInfo_No0035_Name,
            description: ParamInfo_CommonDesc_EncoderResolution,
            support: allIf);
    });

    // ---------- No.36 ----------
    Add(d, ParamContents_Fw000.SPEED_SAMPLING_PERIOD, ctx =>
    {
        // Same availability as OVERLOAD_ALARM_TIME. The hint is Hidden only in 209..219 and
        // HighlightYellow otherwise, so a developer on 220 or later sees it highlighted.
        bool available = (ctx.FirmwareMain < 209 || ctx.IsDeveloperMode);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.SPEED_SAMPLING_PERIOD, ctx);

        return Make(ParamContents_Fw000.SPEED_SAMPLING_PERIOD,
            numericRange: new ParamRange(0, 2),
            rangeText: null,
            defaultText: "2",
            hint: (ctx.FirmwareMain >= 209 && ctx.FirmwareMain < 220) ? UiHint.Hidden : UiHint.HighlightYellow,
            name: ParamInfo_No0036_Name,
            description: ParamInfo_No0036_Desc,
            support: allIf);
    });

    // ---------- No.37 ----------
    Add(d, ParamContents_Fw000.MOTOR_POLES, ctx =>
    {
        // Lower bound 1 with the 220 upper split; the default is the product-specific text.
        int upper = (ctx.FirmwareMain < 220) ? 65535 : 32767;
        return Make(ParamContents_Fw000.MOTOR_POLES,
            numericRange: new ParamRange(1, upper),
            rangeText: null,
            defaultText: ParamInfo_Common_ProductSpecific,
            hint: UiHint.KeyParameter,
            name: ParamInfo_No0037_Name,
            description: ParamInfo_No0037_Desc,
            support: allIf);
    });

    // ---------- No.38 ----------
    Add(d, ParamContents_Fw000.SENSOR_TYPE, ctx =>
    {
        // Only the description depends on version: below 200 versus 200 and later. With no numeric
        // range, Make keeps ParamInfo_No0038_Range as the range text. The hint combines two UiHint
        // values with bitwise OR.
        bool lt200 = (ctx.FirmwareMain < 200);
        return Make(ParamContents_Fw000.SENSOR_TYPE,
            numericRange: null,
            rangeText: ParamInfo_No0038_Range,
            defaultText: ParamInfo_No0038_Default,
            hint: UiHint.HighlightYellow | UiHint.KeyParameter,
            name: ParamInfo_No0038_Name,
            description: lt200 ? ParamInfo_No0038_Desc_Lt200 : ParamInfo_No0038_Desc,
            support: allIf);
    });

    // ---------- No.39 ----------
    Add(d, ParamContents_Fw000.COMMUTATION_OFFSET, ctx =>
    {
        // Range 0..3599 with default 3300 on every version, marked KeyParameter.
        return Make(ParamContents_Fw000.COMMUTATION_OFFSET,
            numericRange: new ParamRange(0, 3599),
            rangeText: null,
            defaultText: "3300",
            hint: UiHint.KeyParameter,
            name: ParamInfo_No0039_Name,
            description: ParamInfo_No0039_Desc,
            support: allIf);
    });

    // ---------- No.40 ----------
    Add(d, ParamContents_Fw000.CS_LOGIC, ctx =>
    {
        // Same availability rule as OVERLOAD_ALARM_TIME. Here the hint is Hidden in 209..219 and
        // KeyParameter otherwise.
        bool available = (ctx.FirmwareMain < 209 || ctx.IsDeveloperMode);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.CS_LOGIC, ctx);

        return Make(ParamContents_Fw000.CS_LOGIC,
            numericRange: new ParamRange(0, 7),
            rangeText: null,
            defaultText: "0",
            hint: (ctx.FirmwareMain >= 209 && ctx.FirmwareMain < 220) ? UiHint.Hidden : UiHint.KeyParameter,
            name: ParamInfo_No0040_Name,
            description: ParamInfo_No0040_Desc,
            support: allIf);
    });

    // ---------- No.41 ----------
    Add(d, ParamContents_Fw000.COMM_PITCH_HI, ctx =>
    {
        // The entries from COMM_PITCH_HI through POLE_DETECT_MODE are developer-only on every
        // version and always Hidden.
        bool available = ctx.IsDeveloperMode;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.COMM_PITCH_HI, ctx);

        return Make(ParamContents_Fw000.COMM_PITCH_HI,
            numericRange: new ParamRange(0, 65535),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.Hidden,
            name: ParamInfo_No0041_Name,
            description: ParamInfo_No0041_Desc,
            support: allIf);
    });

    // ---------- No.42 ----------
    Add(d, ParamContents_Fw000.COMM_PITCH_LO, ctx =>
    {
        bool available = ctx.IsDeveloperMode;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.COMM_PITCH_LO, ctx);

        // Default 1000, while the upper half defaults to 0; both span 0..65535.
        return Make(ParamContents_Fw000.COMM_PITCH_LO,
            numericRange: new ParamRange(0, 65535),
            rangeText: null,
            defaultText: "1000",
            hint: UiHint.Hidden,
            name: ParamInfo_No0042_Name,
            description: ParamInfo_No0042_Desc,
            support: allIf);
    });

    // ---------- No.43 ----------
    Add(d, ParamContents_Fw000.POLE_DETECT_WAIT, ctx =>
    {
        bool available = ctx.IsDeveloperMode;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.POLE_DETECT_WAIT, ctx);

        // Range 0..128, developer-only and Hidden.
        return Make(ParamContents_Fw000.POLE_DETECT_WAIT,
            numericRange: new ParamRange(0, 128),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.Hidden,
            name: ParamInfo_No0043_Name,
            description: ParamInfo_No0043_Desc,
            support: allIf);
    });

    // ---------- No.44 ----------
    Add(d, ParamContents_Fw000.POLE_DETECT_MODE, ctx =>
    {
        bool available = ctx.IsDeveloperMode;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.POLE_DETECT_MODE, ctx);

        return Make(ParamContents_Fw000.POLE_DETECT_MODE,
            numericRange: new ParamRange(0, 1),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.Hidden,
            name: ParamInfo_No0044_Name,
            description: ParamInfo_No0044_Desc,
            support: allIf);
    });

    // ---------- No.45 ----------
    Add(d, ParamContents_Fw000.MOTOR_OUTPUT_TYPE, ctx =>
    {
        bool available = (ctx.FirmwareMain < 209 || ctx.IsDeveloperMode);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.MOTOR_OUTPUT_TYPE, ctx);

        // Same rule as CS_LOGIC, with range 0..1: Hidden in 209..219 and KeyParameter otherwise.
        return Make(ParamContents_Fw000.MOTOR_OUTPUT_TYPE,
            numericRange: new ParamRange(0, 1),
            rangeText: null,
            defaultText: "0",
            hint: (ctx.FirmwareMain >= 209 && ctx.FirmwareMain < 220) ? UiHint.Hidden : UiHint.KeyParameter,
            name: ParamInfo_No0045_Name,
            description: ParamInfo_No0045_Desc,
            support: allIf);
    });

    // ---------- No.46 ----------
    Add(d, ParamContents_Fw000.CS_ENC_REL, ctx =>
    {
        bool available = (ctx.FirmwareMain < 209 || ctx.IsDeveloperMode);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.CS_ENC_REL, ctx);

        // Same availability and hint rule as MOTOR_OUTPUT_TYPE.
        return Make(ParamContents_Fw000.CS_ENC_REL,
            numericRange: new ParamRange(0, 1),
            rangeText: null,
            defaultText: "0",
            hint: (ctx.FirmwareMain >= 209 && ctx.FirmwareMain < 220) ? UiHint.Hidden : UiHint.KeyParameter,
            name: ParamInfo_No0046_Name,
            description: ParamInfo_No0046_Desc,
            support: allIf);
    });

    // ---------- No.48 ----------
    Add(d, ParamContents_Fw000.CURRENT_I_GAIN, ctx =>
    {
        // 220未満は Dev時のみ表示（それ以外は予備）
        if (ctx.FirmwareMain < 220 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.CURRENT_I_GAIN, ctx);

        // Past the gate, lt220 is true only for a developer below 220, who gets 1..10000, Hidden
        // and the _Lt220 name. 220 and later gives everyone 1..4096 with no hint, so the
        // 220-and-later upper bound is the smaller one.
        bool lt220 = (ctx.FirmwareMain < 220);
        int upper = lt220 ? 10000 : 4096;

        return Make(ParamContents_Fw000.CURRENT_I_GAIN,
            numericRange: new ParamRange(1, upper),
            rangeText: null,
            defaultText: "0",
            hint: lt220 ? UiHint.Hidden : UiHint.None,
            name: lt220 ? ParamInfo_No0048_Name_Lt220 : ParamInfo_No0048_Name,
            description: ParamInfo_No0048_Desc,
            support: allIf);
    });

    // ---------- No.49 ----------
    Add(d, ParamContents_Fw000.CURRENT_I_LIMIT_OR_ID_I_GAIN, ctx =>
    {
        if (ctx.FirmwareMain < 220 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.CURRENT_I_LIMIT_OR_ID_I_GAIN, ctx);

        // Both bounds change at 220: 0..32767 below it (developer only) and 1..4096 from it. The
        // name and the description switch at the same point.
        bool lt220 = (ctx.FirmwareMain < 220);
        int min = lt220 ? 0 : 1;
        int upper = lt220 ? 32767 : 4096;

        return Make(ParamContents_Fw000.CURRENT_I_LIMIT_OR_ID_I_GAIN,
            numericRange: new ParamRange(min, upper),
            rangeText: null,
            defaultText: "0",
            hint: lt220 ? UiHint.Hidden : UiHint.None,
            name: lt220 ? ParamInfo_No0049_Name_Lt220 : ParamInfo_No0049_Name,
            description: lt220 ? ParamInfo_No0049_Desc_Lt220 : ParamInfo_No0049_Desc,
            support: allIf);
    });

    // ---------- No.50 ----------
    Add(d, ParamContents_Fw000.CURRENT_GAIN, ctx =>
    {
        // Visible to everyone on every version. Below 220 the range is 1..4096, and from 220 it is
        // 0..10000; the default is the product-specific text.
        bool lt220 = (ctx.FirmwareMain < 220);
        int min = lt220 ? 1 : 0;
        int upper = lt220 ? 4096 : 10000;

        return Make(ParamContents_Fw000.CURRENT_GAIN,
            numericRange: new ParamRange(min, upper),
            rangeText: null,
            defaultText: ParamInfo_Common_ProductSpecific,
            hint: UiHint.None,
            name: lt220 ? ParamInfo_No0050_Name_Lt220 : ParamInfo_No0050_Name,
            description: ParamInfo_No0050_Desc,
            support: allIf);
    });

    // ---------- No.51 ----------
    Add(d, ParamContents_Fw000.U_FB_OR_ID_GAIN, ctx =>
    {
        // Everyone sees this entry. The upper bound is 256 below 220 and 10000 from 220, and the
        // name and description switch with it.
        bool lt220 = (ctx.FirmwareMain < 220);
        int upper = lt220 ? 256 : 10000;

        return Make(ParamContents_Fw000.U_FB_OR_ID_GAIN,
            numericRange: new ParamRange(0, upper),
            rangeText: null,
            defaultText: "10",
            hint: UiHint.None,
            name: lt220 ? ParamInfo_No0051_Name_Lt220 : ParamInfo_No0051_Name,
            description: lt220 ? ParamInfo_No0051_Desc_Lt220 : ParamInfo_No0051_Desc,
            support: allIf);
    });

    // ---------- No.52 ----------
    Add(d, ParamContents_Fw000.TORQUE_POLARITY, ctx =>
    {
        bool available = (ctx.FirmwareMain < 209 || ctx.IsDeveloperMode);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.TORQUE_POLARITY, ctx);

        // Same availability as CS_LOGIC: Hidden in 209..219, KeyParameter otherwise, range 0..1.
        return Make(ParamContents_Fw000.TORQUE_POLARITY,
            numericRange: new ParamRange(0, 1),
            rangeText: null,
            defaultText: "0",
            hint: (ctx.FirmwareMain >= 209 && ctx.FirmwareMain < 220) ? UiHint.Hidden : UiHint.KeyParameter,
            name: ParamInfo_No0052_Name,
            description: ParamInfo_No0052_Desc,
            support: allIf);
    });

    // ---------- No.53 ----------
    Add(d, ParamContents_Fw000.TORQUE_LIMIT_CW, ctx =>
    {
        // Clockwise and counterclockwise limits both use 0..100 with default 100 and no version
        // dependency.
        return Make(ParamContents_Fw000.TORQUE_LIMIT_CW,
            numericRange: new ParamRange(0, 100),
            rangeText: null,
            defaultText: "100",
            hint: UiHint.None,
            name: ParamInfo_No0053_Name,
            description: ParamInfo_No0053_Desc,
            support: allIf);
    });

    // ---------- No.54 ----------
    Add(d, ParamContents_Fw000.TORQUE_LIMIT_CCW, ctx =>
    {
        return Make(ParamContents_Fw000.TORQUE_LIMIT_CCW,
            numericRange: new ParamRange(0, 100),
            rangeText: null,
            defaultText: "100",
            hint: UiHint.None,
            name: ParamInfo_No0054_Name,
            description: ParamInfo_No0054_Desc,
            support: allIf);
    });

    // ---------- No.55 ----------
    Add(d, ParamContents_Fw000.V_PHASE_CURRENT_FB_GAIN, ctx =>
    {
        // 220未満は表示、220以降は予備（＝Resolver側で分岐）
        bool lt220 = (ctx.FirmwareMain < 220);
        // From 220 the placeholder is returned even in developer mode. Below 220 everyone sees the
        // entry with 0..256.
        if (!lt220)
            return MakeReservedInfo(ParamContents_Fw000.V_PHASE_CURRENT_FB_GAIN, ctx);

        return Make(ParamContents_Fw000.V_PHASE_CURRENT_FB_GAIN,
            numericRange: new ParamRange(0, 256),
            rangeText: null,
            defaultText: "10",
            hint: UiHint.None,
            name: ParamInfo_No0055_Name,
            description: ParamInfo_No0055_Desc,
            support: allIf);
    });

    // ---------- No.56 ----------
    Add(d, ParamContents_Fw000.CMD_MAX_OR_INTERNAL_CURRENT_CMD1, ctx =>
    {
        // Hidden only for a non-developer in 209..214. 208 or lower, 215 or later, and any
        // developer pass this check.
        bool available = (ctx.FirmwareMain >= 215 || ctx.FirmwareMain < 209 || ctx.IsDeveloperMode);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.CMD_MAX_OR_INTERNAL_CURRENT_CMD1, ctx);

        // From 215 the number means the external maximum entry for everyone, whatever the mode.
        if (ctx.FirmwareMain >= 215)
        {
            return Make(ParamContents_Fw000.CMD_MAX_OR_INTERNAL_CURRENT_CMD1,
                numericRange: new ParamRange(0, 10000),
                rangeText: null,
                defaultText: "500",
                hint: UiHint.None,
                name: ParamInfo_No0056_Name_ExternalMax,
                description: ParamInfo_No0056_Desc_ExternalMax,
                support: allIf);
        }
        else
        {
            // Reached below 209, or by a developer in 209..214. The upper bound is 2000 up to 205
            // and 10000 after, so 205 gives 0..2000 and 206 gives 0..10000.
            int upper = (ctx.FirmwareMain <= 205) ? 2000 : 10000;
            return Make(ParamContents_Fw000.CMD_MAX_OR_INTERNAL_CURRENT_CMD1,
                numericRange: new ParamRange(0, upper),
                rangeText: null,
                defaultText: "500",
                hint: UiHint.None,
                name: ParamInfo_No0056_Name_InternalCurrentCmd1,
                description: ParamInfo_No0056_Desc_InternalCurrentCmd1,
                support: allIf);
        }
    });

    // ---------- No.57 ----------
    Add(d, ParamContents_Fw000.INTERNAL_CMD_VALUE, ctx =>
    {
        // Same 205 split as the internal branch of CMD_MAX_OR_INTERNAL_CURRENT_CMD1, but without
        // any gate, so every version and mode gets this entry.
        int upper = (ctx.FirmwareMain <= 205) ? 2000 : 10000;
        return Make(ParamContents_Fw000.INTERNAL_CMD_VALUE,
            numericRange: new ParamRange(0, upper),
            rangeText: null,
            defaultText: "500",
            hint: UiHint.None,
            name: ParamInfo_No0057_Name,
            description: ParamInfo_No0057_Desc,
            support: allIf);
    });

    // ---------- No.58 ----------
    Add(d, ParamContents_Fw000.VARIOUS_SETTINGS, ctx =>
    {
        // 表示文言の v200 / v211 文言差分（Dev時はデバッグ用文言）
        bool lt200 = (ctx.FirmwareMain < 200);
        // Three version bands times two modes pick one of six descriptions. For example, 199
        // developer gives the Lt200 debug text, 210 user gives the 200..210 text, and 211
        // developer gives the Ge211 debug text.
        bool ge211 = (ctx.FirmwareMain >= 211);

        string desc;
        if (lt200)
            desc = ctx.IsDeveloperMode ? ParamInfo_No0058_Desc_FwLt200_Debug : ParamInfo_No0058_Desc_FwLt200;
        else if (!ge211)
            desc = ctx.IsDeveloperMode ? ParamInfo_No0058_Desc_Fw200to210_Debug : ParamInfo_No0058_Desc_Fw200to210;
        else
            desc = ctx.IsDeveloperMode ? ParamInfo_No0058_Desc_FwGe211_Debug : ParamInfo_No0058_Desc_FwGe211;

        int upper = ge211 ? 1024 : 255; // 0..255 / v211以降は 0..1024

        // Name and default 130 stay fixed; only the description and the upper bound vary, so 210
        // gives 0..255 and 211 gives 0..1024.
        return Make(ParamContents_Fw000.VARIOUS_SETTINGS,
            numericRange: new ParamRange(0, upper),
            rangeText: null,
            defaultText: "130",
            hint: UiHint.None,
            name: ParamInfo_No0058_Name,
            description: desc,
            support: allIf);
    });

    // ---------- No.59 ----------
    Add(d, ParamContents_Fw000.HOME_START_DELAY, ctx =>
    {
        // Strictly greater than 211: 211 gets the placeholder and 212 gets the entry, and
        // developer mode makes no difference.
        bool available = (ctx.FirmwareMain > 211);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.HOME_START_DELAY, ctx);

        return Make(ParamContents_Fw000.HOME_START_DELAY,
            numericRange: new ParamRange(0, 65535),
            rangeText: null,
            defaultText: "500",
            hint: UiHint.None,
            name: ParamInfo_No0059_Name,
            description: ParamInfo_No0059_Desc,
            support: allIf);
    });

    // ---------- No.60 ----------
    Add(d, ParamContents_Fw000.ACTION_MODE, ctx =>
    {
        // Fixed 0..3 with default 3 and HighlightYellow; ctx is not read.
        return Make(ParamContents_Fw000.ACTION_MODE,
            numericRange: new ParamRange(0, 3),
            rangeText: null,
            defaultText: "3",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0060_Name,
            description: ParamInfo_No0060_Desc,
            support: allIf);
    });

    // ---------- No.61 ----------
    Add(d, ParamContents_Fw000.ORIGIN_OPERATION_MODE, ctx =>
    {
        int upper = (ctx.FirmwareMain <= 211) ? 5 : 263; // v212以降は 0..263
        // The description uses the same split as the bound (above 211 versus 211 or lower), so
        // both change together at 212.
        return Make(ParamContents_Fw000.ORIGIN_OPERATION_MODE,
            numericRange: new ParamRange(0, upper),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0061_Name,
            description: ctx.FirmwareMain > 211 ? ParamInfo_No0061_Desc_Extended : ParamInfo_No0061_Desc_Base,
            support: allIf);
    });

    // ---------- No.62 ----------
    Add(d, ParamContents_Fw000.INTERNAL_CMD_RPM, ctx =>
    {
        // Fixed 1..15000 with default 200 on every version.
        return Make(ParamContents_Fw000.INTERNAL_CMD_RPM,
            numericRange: new ParamRange(1, 15000),
            rangeText: null,
            defaultText: "200",
            hint: UiHint.None,
            name: ParamInfo_No0062_Name,
            description: ParamInfo_No0062_Desc,
            support: allIf);
    });

    // ---------- No.63 ----------
    Add(d, ParamContents_Fw000.INTERNAL_CMD_ACCEL, ctx =>
    {
        bool lt220 = (ctx.FirmwareMain < 220);
        int upper = lt220 ? 65535 : 32767;
        // Lower bound 1 with the 220 upper split; the deceleration entry below has identical
        // bounds and default 400.
        return Make(ParamContents_Fw000.INTERNAL_CMD_ACCEL,
            numericRange: new ParamRange(1, upper),
            rangeText: null,
            defaultText: "400",
            hint: UiHint.None,
            name: ParamInfo_No0063_Name,
            description: ParamInfo_No0063_Desc,
            support: allIf);
    });

    // ---------- No.64 ----------
    Add(d, ParamContents_Fw000.INTERNAL_CMD_DECEL, ctx =>
    {
        bool lt220 = (ctx.FirmwareMain < 220);
        int upper = lt220 ? 65535 : 32767;
        return Make(ParamContents_Fw000.INTERNAL_CMD_DECEL,
            numericRange: new ParamRange(1, upper),
            rangeText: null,
            defaultText: "400",
            hint: UiHint.None,
            name: ParamInfo_No0064_Name,
            description: ParamInfo_No0064_Desc,
            support: allIf);
    });

    // ---------- No.65 ----------
    Add(d, ParamContents_Fw000.HOME_RPM, ctx =>
    {
        return Make(ParamContents_Fw000.HOME_RPM,
            numericRange: new ParamRange(1, 15000),
            rangeText: null,
            defaultText: "20",
            hint: UiHint.None,
            name: ParamInfo_No0065_Name,
            description: ParamInfo_No0065_Desc,
            support: allIf);
    });

    // ---------- No.66 ----------
    Add(d, ParamContents_Fw000.SOFT_LIMIT_FWD_UPPER, ctx =>
    {
        // Below 220 the four soft-limit halves are unsigned 0..65535, and from 220 they are signed
        // -32768..32767. The default text changes with them: this entry gives 32767 below 220 and
        // -1 from 220.
        bool lt220 = (ctx.FirmwareMain < 220);
        int min = lt220 ? 0 : -32768;
        int upper = lt220 ? 65535 : 32767;

        return Make(ParamContents_Fw000.SOFT_LIMIT_FWD_UPPER,
            numericRange: new ParamRange(min, upper),
            rangeText: null,
            defaultText: lt220 ? "32767" : "-1",
            hint: UiHint.None,
            name: ParamInfo_No0066_Name,
            description: ParamInfo_CommonDesc_SoftwareLimit,
            support: allIf);
    });

    // ---------- No.67 ----------
    Add(d, ParamContents_Fw000.SOFT_LIMIT_FWD_LOWER, ctx =>
    {
        bool lt220 = (ctx.FirmwareMain < 220);
        int min = lt220 ? 0 : -32768;
        int upper = lt220 ? 65535 : 32767;

        // Same bound split as SOFT_LIMIT_FWD_UPPER. The default is 65535 below 220 and 32767 from
        // 220.
        return Make(ParamContents_Fw000.SOFT_LIMIT_FWD_LOWER,
            numericRange: new ParamRange(min, upper),
            rangeText: null,
            defaultText: lt220 ? "65535" : "32767",
            hint: UiHint.None,
            name: ParamInfo_No0067_Name,
            description: ParamInfo_CommonDesc_SoftwareLimit,
            support: allIf);
    });

    // ---------- No.68 ----------
    Add(d, ParamContents_Fw000.SOFT_LIMIT_REV_UPPER, ctx =>
    {
        bool lt220 = (ctx.FirmwareMain < 220);
        int min = lt220 ? 0 : -32768;
        int upper = lt220 ? 65535 : 32767;

        // The default is 32768 below 220 and 0 from 220, with the same bound split.
        return Make(ParamContents_Fw000.SOFT_LIMIT_REV_UPPER,
            numericRange: new ParamRange(min, upper),
            rangeText: null,
            defaultText: lt220 ? "32768" : "0",
            hint: UiHint.None,
            name: ParamInfo_No0068_Name,
            description: ParamInfo_CommonDesc_SoftwareLimit,
            support: allIf);
    });

    // ---------- No.69 ----------
    Add(d, ParamContents_Fw000.SOFT_LIMIT_REV_LOWER, ctx =>
    {
        bool lt220 = (ctx.FirmwareMain < 220);
        int min = lt220 ? 0 : -32768;
        int upper = lt220 ? 65535 : 32767;

        // The default is 0 below 220 and -32768 from 220, the new lower bound itself.
        return Make(ParamContents_Fw000.SOFT_LIMIT_REV_LOWER,
            numericRange: new ParamRange(min, upper),
            rangeText: null,
            defaultText: lt220 ? "0" : "-32768",
            hint: UiHint.None,
            name: ParamInfo_No0069_Name,
            description: ParamInfo_CommonDesc_SoftwareLimit,
            support: allIf);
    });

    // ---------- No.70 ----------
    Add(d, ParamContents_Fw000.LIMIT_SENSOR_LOGIC, ctx =>
    {
        // Developer-only on every version but, unlike most developer-only entries, it keeps hint
        // None.
        bool available = ctx.IsDeveloperMode;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.LIMIT_SENSOR_LOGIC, ctx);

        return Make(ParamContents_Fw000.LIMIT_SENSOR_LOGIC,
            numericRange: new ParamRange(0, 8),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0070_Name,
            description: ParamInfo_No0070_Desc,
            support: allIf);
    });

    // ---------- No.71 ----------
    Add(d, ParamContents_Fw000.PARAM_71, ctx =>
    {
        // 208 or lower, and 210 in developer mode, get the torque-constant entry. 209 in any mode
        // and 210 without developer mode get the placeholder, and 211 and later get the
        // in-position error time entry for everyone.
        bool lt209 = ctx.FirmwareMain < 209;
        bool isDev210 = (ctx.FirmwareMain == 210 && ctx.IsDeveloperMode);

        if (lt209 || isDev210)
        {
            return Make(ParamContents_Fw000.PARAM_71,
                numericRange: new ParamRange(0, 65535),
                rangeText: null,
                defaultText: "0",
                hint: UiHint.None,
                name: ParamInfo_No0071_Name_TorqueConstant,
                description: ParamInfo_No0071_Desc_TorqueConstant,
                support: allIf);
        }

        // Reached only when the first branch did not apply. Of those versions, 209 and a
        // non-developer 210 are below 211 and get the placeholder.
        if (ctx.FirmwareMain < 211) return MakeReservedInfo(ParamContents_Fw000.PARAM_71, ctx);

        return Make(ParamContents_Fw000.PARAM_71,
            numericRange: new ParamRange(0, 65535),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0071_Name_InpositionErrorTime,
            description: ParamInfo_No0071_Desc_InpositionErrorTime,
            support: allIf);
    });

    // ---------- No.72 ----------
    Add(d, ParamContents_Fw000.PARAM_72, ctx =>
    {
        // Same version map as PARAM_71, with different name and description resources.
        bool lt209 = ctx.FirmwareMain < 209;
        bool isDev210 = (ctx.FirmwareMain == 210 && ctx.IsDeveloperMode);

        if (lt209 || isDev210)
        {
            return Make(ParamContents_Fw000.PARAM_72,
                numericRange: new ParamRange(0, 65535),
                rangeText: null,
                defaultText: "0",
                hint: UiHint.None,
                name: ParamInfo_No0072_Name_InertiaAssumed,
                description: ParamInfo_No0072_Desc_InertiaAssumed,
                support: allIf);
        }

        if (ctx.FirmwareMain < 211) return MakeReservedInfo(ParamContents_Fw000.PARAM_72, ctx);

        return Make(ParamContents_Fw000.PARAM_72,
            numericRange: new ParamRange(0, 65535),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0072_Name_OscillationErrorCount,
            description: ParamInfo_No0072_Desc_OscillationErrorCount,
            support: allIf);
    });

    // ---------- No.73 ----------
    Add(d, ParamContents_Fw000.PARAM_73, ctx =>
    {
        // FW分岐: v201以下は測定時間、v202..v207 は予備、v208以降はトルク方向切替時間
        if (ctx.FirmwareMain > 201 && ctx.FirmwareMain <= 207) return MakeReservedInfo(ParamContents_Fw000.PARAM_73, ctx);

        // After the gate, only 201 or lower and 208 or later reach this point. 201 gives range
        // 50..300, and 208 gives 100..30000 with the switch-time texts; both keep default 1000.
        bool lt202 = ctx.FirmwareMain <= 201;

        return Make(ParamContents_Fw000.PARAM_73,
            numericRange: lt202 ? new ParamRange(50, 300) : new ParamRange(100, 30000),
            rangeText: null,
            defaultText: "1000",
            hint: UiHint.None,
            name: lt202
                ? ParamInfo_No0073_Name_MeasuringTime
                : ParamInfo_No0073_Name_TrqDirSwitchTime,
            description: lt202
                ? ParamInfo_CommonDesc_AutoTuneMeasuringTime
                : ParamInfo_No0073_Desc_TrqDirSwitchTime,
            support: allIf);
    });


    // ---------- No.76 ----------
    Add(d, ParamContents_Fw000.SHIFT_ANGLE, ctx =>
    {
        // 220 and later only; developer mode does not unlock it earlier.
        bool available = (ctx.FirmwareMain >= 220);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.SHIFT_ANGLE, ctx);

        return Make(ParamContents_Fw000.SHIFT_ANGLE,
            numericRange: new ParamRange(0, 3599),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0076_Name,
            description: ParamInfo_No0076_Desc,
            support: allIf);
    });

    // ---------- No.77 ----------
    Add(d, ParamContents_Fw000.MODEL_NO, ctx =>
    {
        // 202 and later for everyone; earlier versions get the placeholder even in developer mode.
        bool available = (ctx.FirmwareMain >= 202);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.MODEL_NO, ctx);

        return Make(ParamContents_Fw000.MODEL_NO,
            numericRange: new ParamRange(0, 33),
            rangeText: null,
            defaultText: ParamInfo_Default_ProductSpecific,
            hint: UiHint.None,
            name: ParamInfo_No0077_Name,
            description: ParamInfo_No0077_Desc,
            support: allIf);
    });

    // ---------- No.78 ----------
    Add(d, ParamContents_Fw000.USB_BAUDRATE, ctx =>
    {
        // 207 gives 0..2 and 208 gives 0..3, and the description switches at the same version.
        int upper = (ctx.FirmwareMain < 208) ? 2 : 3; // USB仕様変更は v208以降
        return Make(ParamContents_Fw000.USB_BAUDRATE,
            numericRange: new ParamRange(0, upper),
            rangeText: null,
            defaultText: "2",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0078_Name,
            description: ctx.FirmwareMain < 208 ? ParamInfo_No0078_Desc_Lt208 : ParamInfo_No0078_Desc_Ge208,
            support: allIf);
    });

    // ---------- No.79 ----------
    Add(d, ParamContents_Fw000.PARAMETER_ID, ctx =>
    {
        // No numeric range, so the range and default columns show the impossible and
        // not-applicable resource texts. The entry is the same on every version.
        return Make(ParamContents_Fw000.PARAMETER_ID,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0079_Name,
            description: ParamInfo_No0079_Desc,
            support: allIf);
    });

    // ---------- No.80..No.84 ----------
    Add(d, ParamContents_Fw000.ALARM_HISTORY1, ctx =>
        Make(ParamContents_Fw000.ALARM_HISTORY1,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0080_Name,
            description: BuildAlarmHistoryDescription(ctx),
            support: allIf));

    // The alarm history entries differ only in name. The description is computed on each call by
    // BuildAlarmHistoryDescription, which reads both FirmwareMain and FirmwareSub.
    Add(d, ParamContents_Fw000.ALARM_HISTORY2, ctx =>
        Make(ParamContents_Fw000.ALARM_HISTORY2,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0081_Name,
            description: BuildAlarmHistoryDescription(ctx),
            support: allIf));

    Add(d, ParamContents_Fw000.ALARM_HISTORY3, ctx =>
        Make(ParamContents_Fw000.ALARM_HISTORY3,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0082_Name,
            description: BuildAlarmHistoryDescription(ctx),
            support: allIf));

    Add(d, ParamContents_Fw000.ALARM_HISTORY4, ctx =>
        Make(ParamContents_Fw000.ALARM_HISTORY4,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0083_Name,
            description: BuildAlarmHistoryDescription(ctx),
            support: allIf));

    Add(d, ParamContents_Fw000.ALARM_HISTORY5, ctx =>
        Make(ParamContents_Fw000.ALARM_HISTORY5,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0084_Name,
            description: BuildAlarmHistoryDescription(ctx),
            support: allIf));

    // ---------- No.85..No.88 ----------
    Add(d, ParamContents_Fw000.LIMIT_ALARM, ctx =>
        Make(ParamContents_Fw000.LIMIT_ALARM,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0085_Name,
            description: BuildLimitAlarmDescription(ctx),
            support: allIf));

    // Description from BuildAlarmDescription, which depends on both version and mode; range and
    // default are the fixed not-applicable texts.
    Add(d, ParamContents_Fw000.ALARM, ctx =>
        Make(ParamContents_Fw000.ALARM,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0086_Name,
            description: BuildAlarmDescription(ctx),
            support: allIf));

    // Fixed content with no version or mode dependency.
    Add(d, ParamContents_Fw000.DRIVER_STATUS, ctx =>
        Make(ParamContents_Fw000.DRIVER_STATUS,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0087_Name,
            description: ParamInfo_No0087_Desc,
            support: allIf));

    Add(d, ParamContents_Fw000.INERTIA, ctx =>
    {
        // Equivalent to below 209 or developer mode: 208 shows the entry to everyone, while 209
        // and later show it only to developers.
        bool available = !(ctx.FirmwareMain >= 209 && !ctx.IsDeveloperMode);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.INERTIA, ctx);

        // True only for 201 or lower, which get the calculated-inertia texts. 202 and later,
        // including 202..208, get the graph-status texts.
        bool lt204 = ctx.FirmwareMain <= 201;
        return Make(ParamContents_Fw000.INERTIA,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: lt204 ? ParamInfo_No0088_Name_InertiaCalculated : ParamInfo_No0088_Name_GraphStatus,
            description: lt204 ? ParamInfo_No0088_Desc_InertiaCalculated : ParamInfo_No0088_Desc_GraphStatus,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.COMMUTATING_ELECTRICAL_ANGLE, ctx =>
    {
        // Same availability rule as INERTIA, with fixed texts.
        bool available = !(ctx.FirmwareMain >= 209 && !ctx.IsDeveloperMode);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.COMMUTATING_ELECTRICAL_ANGLE, ctx);

        return Make(ParamContents_Fw000.COMMUTATING_ELECTRICAL_ANGLE,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0089_Name,
            description: ParamInfo_No0089_Desc,
            support: allIf);
    });

    // ---------- No.91..No.99 ----------
    Add(d, ParamContents_Fw000.CUR_POS_UPPER, ctx =>
    {
        // The current and command position halves are developer-only on every version and share
        // one description resource.
        bool available = ctx.IsDeveloperMode;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.CUR_POS_UPPER, ctx);

        return Make(ParamContents_Fw000.CUR_POS_UPPER,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0091_Name,
            description: ParamInfo_CommonDesc_UpperLower32bitSigned,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.CUR_POS_LOWER, ctx =>
    {
        bool available = ctx.IsDeveloperMode;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.CUR_POS_LOWER, ctx);

        return Make(ParamContents_Fw000.CUR_POS_LOWER,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0092_Name,
            description: ParamInfo_CommonDesc_UpperLower32bitSigned,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.CMD_POS_UPPER, ctx =>
    {
        bool available = ctx.IsDeveloperMode;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.CMD_POS_UPPER, ctx);

        return Make(ParamContents_Fw000.CMD_POS_UPPER,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0094_Name,
            description: ParamInfo_CommonDesc_UpperLower32bitSigned,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.CMD_POS_LOWER, ctx =>
    {
        bool available = ctx.IsDeveloperMode;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.CMD_POS_LOWER, ctx);

        return Make(ParamContents_Fw000.CMD_POS_LOWER,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0095_Name,
            description: ParamInfo_CommonDesc_UpperLower32bitSigned,
            support: allIf);
    });

    // Developer-only; non-developers get the manufacturer-use placeholder for this number.
    Add(d, ParamContents_Fw000.FIRMWARE_VERSION_NO, ctx =>
    {
        bool available = ctx.IsDeveloperMode;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.FIRMWARE_VERSION_NO, ctx);

        return Make(ParamContents_Fw000.FIRMWARE_VERSION_NO,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0096_Name,
            description: ParamInfo_No0096_Desc,
            support: allIf);
    });

    // Developer-only, with no numeric range.
    Add(d, ParamContents_Fw000.CHECKSUM, ctx =>
    {
        bool available = ctx.IsDeveloperMode;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.CHECKSUM, ctx);

        return Make(ParamContents_Fw000.CHECKSUM,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0099_Name,
            description: ParamInfo_No0099_Desc,
            support: allIf);
    });

    // ---------- No.100..No.103 ----------
    Add(d, ParamContents_Fw000.CONT_RATED_CURRENT, ctx =>
    {
        // The four current ratings share range 0..999, a product-specific default, and
        // HighlightYellow combined with KeyParameter.
        return Make(ParamContents_Fw000.CONT_RATED_CURRENT,
            numericRange: new ParamRange(0, 999),
            rangeText: null,
            defaultText: ParamInfo_Default_ProductSpecific,
            hint: UiHint.HighlightYellow | UiHint.KeyParameter,
            name: ParamInfo_No0100_Name,
            description: ParamInfo_No0100_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.RATED_CURRENT_10S, ctx =>
    {
        return Make(ParamContents_Fw000.RATED_CURRENT_10S,
            numericRange: new ParamRange(0, 999),
            rangeText: null,
            defaultText: ParamInfo_Default_ProductSpecific,
            hint: UiHint.HighlightYellow | UiHint.KeyParameter,
            name: ParamInfo_No0101_Name,
            description: ParamInfo_No0101_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.RATED_CURRENT_3S, ctx =>
    {
        return Make(ParamContents_Fw000.RATED_CURRENT_3S,
            numericRange: new ParamRange(0, 999),
            rangeText: null,
            defaultText: ParamInfo_Default_ProductSpecific,
            hint: UiHint.HighlightYellow | UiHint.KeyParameter,
            name: ParamInfo_No0102_Name,
            description: ParamInfo_No0102_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.INSTANT_MAX_CURRENT, ctx =>
    {
        return Make(ParamContents_Fw000.INSTANT_MAX_CURRENT,
            numericRange: new ParamRange(0, 999),
            rangeText: null,
            defaultText: ParamInfo_Default_ProductSpecific,
            hint: UiHint.HighlightYellow | UiHint.KeyParameter,
            name: ParamInfo_No0103_Name,
            description: ParamInfo_No0103_Desc,
            support: allIf);
    });

    // ---------- No.107 ----------
    Add(d, ParamContents_Fw000.DIRECTION_CHECK, ctx =>
    {
        // Developer-only on every version, with range 0..1 and hint None.
        bool available = ctx.IsDeveloperMode;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.DIRECTION_CHECK, ctx);

        return Make(ParamContents_Fw000.DIRECTION_CHECK,
            numericRange: new ParamRange(0, 1),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0107_Name,
            description: ParamInfo_No0107_Desc,
            support: allIf);
    });

    // ---------- No.108 ----------
    Add(d, ParamContents_Fw000.ABS_COMM_FORMAT, ctx =>
    {
        // 200 and later; below 200 even a developer gets the placeholder.
        bool available = (ctx.FirmwareMain >= 200);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.ABS_COMM_FORMAT, ctx);

        return Make(ParamContents_Fw000.ABS_COMM_FORMAT,
            numericRange: new ParamRange(0, 258),
            rangeText: null,
            defaultText: "257",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0108_Name,
            description: ParamInfo_No0108_Desc,
            support: allIf);
    });

    // ---------- No.109 ----------
    Add(d, ParamContents_Fw000.ANALOG_REF, ctx =>
    {
        bool available = (ctx.FirmwareMain >= 200);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.ANALOG_REF, ctx);

        int upper = (ctx.FirmwareMain < 208) ? 1 : 2; // v208以降は外部機器入力（2）を追加
        // The description switches at 208 together with the upper bound.
        return Make(ParamContents_Fw000.ANALOG_REF,
            numericRange: new ParamRange(0, upper),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0109_Name,
            description: (ctx.FirmwareMain < 208) ? ParamInfo_No0109_Desc_Lt208 : ParamInfo_No0109_Desc_Ge208,
            support: allIf);
    });

    // ---------- No.111..No.112 ----------
    Add(d, ParamContents_Fw000.ABS_OFFSET_UPPER, ctx =>
        Make(ParamContents_Fw000.ABS_OFFSET_UPPER,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0111_Name,
            description: ParamInfo_CommonDesc_AbsOffset_UpperLower32bitSigned,
            support: allIf));

    // No version gate, so even firmware below 200 shows this entry, unlike most neighbours.
    Add(d, ParamContents_Fw000.ABS_OFFSET_LOWER, ctx =>
        Make(ParamContents_Fw000.ABS_OFFSET_LOWER,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0112_Name,
            description: ParamInfo_CommonDesc_AbsOffset_UpperLower32bitSigned,
            support: allIf));

    // ---------- No.113..No.116 ----------
    Add(d, ParamContents_Fw000.DIN1_MODE, ctx =>
    {
        // Available from 200. The upper bound is 15 below 208 and 20 from 208, and the description
        // switches at the same point. The four digital input entries differ only in default and
        // texts.
        bool available = (ctx.FirmwareMain >= 200);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.DIN1_MODE, ctx);

        bool lt208 = (ctx.FirmwareMain < 208);
        return Make(ParamContents_Fw000.DIN1_MODE,
            numericRange: new ParamRange(0, lt208 ? 15 : 20),
            rangeText: null,
            defaultText: "2",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0113_Name,
            description: lt208 ? ParamInfo_No0113_Desc_Lt208 : ParamInfo_No0113_Desc_Ge208,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.DIN2_MODE, ctx =>
    {
        bool available = (ctx.FirmwareMain >= 200);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.DIN2_MODE, ctx);

        bool lt208 = (ctx.FirmwareMain < 208);
        return Make(ParamContents_Fw000.DIN2_MODE,
            numericRange: new ParamRange(0, lt208 ? 15 : 20),
            rangeText: null,
            defaultText: "3",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0114_Name,
            description: lt208 ? ParamInfo_No0114_Desc_Lt208 : ParamInfo_No0114_Desc_Ge208,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.DIN3_MODE, ctx =>
    {
        bool available = (ctx.FirmwareMain >= 200);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.DIN3_MODE, ctx);

        bool lt208 = (ctx.FirmwareMain < 208);
        return Make(ParamContents_Fw000.DIN3_MODE,
            numericRange: new ParamRange(0, lt208 ? 15 : 20),
            rangeText: null,
            defaultText: "4",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0115_Name,
            description: lt208 ? ParamInfo_No0115_Desc_Lt208 : ParamInfo_No0115_Desc_Ge208,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.DIN4_MODE, ctx =>
    {
        bool available = (ctx.FirmwareMain >= 200);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.DIN4_MODE, ctx);

        bool lt208 = (ctx.FirmwareMain < 208);
        return Make(ParamContents_Fw000.DIN4_MODE,
            numericRange: new ParamRange(0, lt208 ? 15 : 20),
            rangeText: null,
            defaultText: "11",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0116_Name,
            description: lt208 ? ParamInfo_No0116_Desc_Lt208 : ParamInfo_No0116_Desc_Ge208,
            support: allIf);
    });

    // ---------- No.119 ----------
    Add(d, ParamContents_Fw000.SUPPLY_VOLTAGE, ctx =>
    {
        // v209以降は Dev 以外予備
        if (ctx.FirmwareMain >= 209 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.SUPPLY_VOLTAGE, ctx);

        // Two gates in sequence. 209 and later without developer mode is stopped first, then
        // anything below 200 is stopped in every mode. The entry is shown to everyone in 200..208
        // and only to developers from 209.
        bool available = (ctx.FirmwareMain >= 200);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.SUPPLY_VOLTAGE, ctx);

        return Make(ParamContents_Fw000.SUPPLY_VOLTAGE,
            numericRange: new ParamRange(0, 600),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0119_Name,
            description: ParamInfo_No0119_Desc,
            support: allIf);
    });

    // ---------- No.120 ----------
    Add(d, ParamContents_Fw000.GRAPH_DATA_COMMAND, ctx =>
    {
        bool available = (ctx.FirmwareMain >= 202);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.GRAPH_DATA_COMMAND, ctx);

        // Shown from 202. The range moves from 1..8 below 209 to 17..34 from 209, and the default
        // is the not-applicable text.
        bool lt209 = ctx.FirmwareMain < 209;
        return Make(ParamContents_Fw000.GRAPH_DATA_COMMAND,
            numericRange: lt209 ? new ParamRange(1, 8) : new ParamRange(17, 34),
            rangeText: null,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0120_Name,
            description: lt209 ? ParamInfo_No0120_Desc_Lt209 : ParamInfo_No0120_Desc_Ge209,
            support: allIf);
    });

    // ---------- No.121 ----------
    Add(d, ParamContents_Fw000.GRAPH_SAMPLING_TIME, ctx =>
    {
        bool available = (ctx.FirmwareMain >= 200);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.GRAPH_SAMPLING_TIME, ctx);

        bool lt209 = ctx.FirmwareMain < 209;
        // The range splits at 220 (1..65535, then 0..32767), while the description splits at 209.
        // So 215 gets 1..65535 with the Ge209 text.
        var range = (ctx.FirmwareMain < 220) ? new ParamRange(1, 65535) : new ParamRange(0, 32767);

        return Make(ParamContents_Fw000.GRAPH_SAMPLING_TIME,
            numericRange: range,
            rangeText: null,
            defaultText: "100",
            hint: UiHint.None,
            name: ParamInfo_No0121_Name,
            description: lt209 ? ParamInfo_No0121_Desc_Lt209 : ParamInfo_No0121_Desc_Ge209,
            support: allIf);
    });

    // ---------- No.122..No.126 ----------
    Add(d, ParamContents_Fw000.TRIGGER_SOURCE, ctx =>
    {
        // Same two gates as SUPPLY_VOLTAGE: shown to everyone in 200..208, and from 209 to
        // developers only.
        if (ctx.FirmwareMain >= 209 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.TRIGGER_SOURCE, ctx);

        bool available = (ctx.FirmwareMain >= 200);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.TRIGGER_SOURCE, ctx);

        return Make(ParamContents_Fw000.TRIGGER_SOURCE,
            numericRange: new ParamRange(0, 4),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0122_Name,
            description: ParamInfo_No0122_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.TRIGGER_LEVEL_1, ctx =>
    {
        if (ctx.FirmwareMain >= 209 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.TRIGGER_LEVEL_1, ctx);

        bool available = (ctx.FirmwareMain >= 200);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.TRIGGER_LEVEL_1, ctx);

        // Range stays 0..65535; at 220 only the name and description switch to the upper-half
        // texts.
        bool lt220 = (ctx.FirmwareMain < 220);
        return Make(ParamContents_Fw000.TRIGGER_LEVEL_1,
            numericRange: new ParamRange(0, 65535),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: lt220 ?
                ParamInfo_No0123_Name :
                ParamInfo_No0123_Name_Upper,
            description: lt220 ? ParamInfo_No0123_Desc : ParamInfo_No0123_Desc_Upper,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.TRIGGER_MODE_OR_LEVEL_2, ctx =>
    {
        if (ctx.FirmwareMain >= 209 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.TRIGGER_MODE_OR_LEVEL_2, ctx);

        bool available = (ctx.FirmwareMain >= 200);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.TRIGGER_MODE_OR_LEVEL_2, ctx);

        // At 220 the number changes meaning: 0..1 below it, and 0..65535 as the lower level half
        // from it.
        bool lt220 = (ctx.FirmwareMain < 220);
        return Make(ParamContents_Fw000.TRIGGER_MODE_OR_LEVEL_2,
            numericRange: lt220 ? new ParamRange(0, 1) : new ParamRange(0, 65535),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: lt220 ? ParamInfo_No0124_Name : ParamInfo_No0124_Name_Lower,
            description: lt220 ? ParamInfo_No0124_Desc : ParamInfo_No0124_Desc_Lower,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.TRIGGER_POSITION_OR_MODE, ctx =>
    {
        if (ctx.FirmwareMain >= 209 && !ctx.IsDeveloperMode)
            return MakeReservedInfo(ParamContents_Fw000.TRIGGER_POSITION_OR_MODE, ctx);

        bool available = (ctx.FirmwareMain >= 200);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.TRIGGER_POSITION_OR_MODE, ctx);

        // Also changes meaning at 220: position 0..500 below it, and mode 0..1 from it.
        bool lt220 = (ctx.FirmwareMain < 220);
        return Make(ParamContents_Fw000.TRIGGER_POSITION_OR_MODE,
            numericRange: lt220 ? new ParamRange(0, 500) : new ParamRange(0, 1),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: lt220 ? ParamInfo_No0125_Name_Position : ParamInfo_No0125_Name_Mode,
            description: lt220 ? ParamInfo_CommonDesc_GraphTriggerPosition : ParamInfo_CommonDesc_GraphTriggerMode,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.TRIGGER_POSITION_220, ctx =>
    {
        // 220 and later only, for every mode; it takes over the trigger-position meaning the
        // previous number had below 220.
        bool available = (ctx.FirmwareMain >= 220);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.TRIGGER_POSITION_220, ctx);

        return Make(ParamContents_Fw000.TRIGGER_POSITION_220,
            numericRange: new ParamRange(0, 500),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0126_Name,
            description: ParamInfo_CommonDesc_GraphTriggerPosition,
            support: allIf);
    });

    // ---------- No.130..No.135 ----------
    Add(d, ParamContents_Fw000.ORIGIN_CONTACT_PULSE_MOVE, ctx =>
    {
        // 212 and later for everyone; developer mode does not unlock it earlier.
        if (ctx.FirmwareMain < 212) return MakeReservedInfo(ParamContents_Fw000.ORIGIN_CONTACT_PULSE_MOVE, ctx);

        return Make(ParamContents_Fw000.ORIGIN_CONTACT_PULSE_MOVE,
            numericRange: new ParamRange(0, 65535),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0130_Name,
            description: ParamInfo_No0130_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.ORIGIN_CONTACT_TORQUE, ctx =>
    {
        // 200 and later, range 0..100 with default 5.
        if (ctx.FirmwareMain < 200) return MakeReservedInfo(ParamContents_Fw000.ORIGIN_CONTACT_TORQUE, ctx);

        return Make(ParamContents_Fw000.ORIGIN_CONTACT_TORQUE,
            numericRange: new ParamRange(0, 100),
            rangeText: null,
            defaultText: "5",
            hint: UiHint.None,
            name: ParamInfo_No0131_Name,
            description: ParamInfo_No0131_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.ORIGIN_CONTACT_TIME, ctx =>
    {
        // Same 212 gate as ORIGIN_CONTACT_PULSE_MOVE.
        if (ctx.FirmwareMain < 212) return MakeReservedInfo(ParamContents_Fw000.ORIGIN_CONTACT_TIME, ctx);

        return Make(ParamContents_Fw000.ORIGIN_CONTACT_TIME,
            numericRange: new ParamRange(0, 65535),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0132_Name,
            description: ParamInfo_No0132_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.ENC_POS_COMM_MODE, ctx =>
    {
        if (ctx.FirmwareMain < 200) return MakeReservedInfo(ParamContents_Fw000.ENC_POS_COMM_MODE, ctx);

        return Make(ParamContents_Fw000.ENC_POS_COMM_MODE,
            numericRange: new ParamRange(0, 1),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0133_Name,
            description: ParamInfo_No0133_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.ENC_POS_COMM_BAUD, ctx =>
    {
        // 208 and later, range 0..4 with default 4 and HighlightYellow.
        if (ctx.FirmwareMain < 208) return MakeReservedInfo(ParamContents_Fw000.ENC_POS_COMM_BAUD, ctx);

        return Make(ParamContents_Fw000.ENC_POS_COMM_BAUD,
            numericRange: new ParamRange(0, 4),
            rangeText: null,
            defaultText: "4",
            hint: UiHint.HighlightYellow,
            name: ParamInfo_No0134_Name,
            description: ParamInfo_No0134_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.ENCODER_STATUS, ctx =>
    {
        // 200 and later, with no numeric range.
        if (ctx.FirmwareMain < 200) return MakeReservedInfo(ParamContents_Fw000.ENCODER_STATUS, ctx);

        return Make(ParamContents_Fw000.ENCODER_STATUS,
            numericRange: null,
            rangeText: ParamInfo_Range_Impossible,
            defaultText: ParamInfo_Default_NotApplicable,
            hint: UiHint.None,
            name: ParamInfo_No0135_Name,
            description: ParamInfo_No0135_Desc,
            support: allIf);
    });

    // ---------- No.136..No.139 ----------
    Add(d, ParamContents_Fw000.GRAPH_MONITOR_ADDR1, ctx =>
    {
        // The four graph monitor address entries appear from 220 only, with range 0..32767 and an
        // empty description passed directly.
        bool available = (ctx.FirmwareMain >= 220);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.GRAPH_MONITOR_ADDR1, ctx);

        return Make(ParamContents_Fw000.GRAPH_MONITOR_ADDR1,
            numericRange: new ParamRange(0, 32767),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0136_Name,
            description: "",
            support: allIf);
    });

    Add(d, ParamContents_Fw000.GRAPH_MONITOR_ADDR2, ctx =>
    {
        bool available = (ctx.FirmwareMain >= 220);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.GRAPH_MONITOR_ADDR2, ctx);

        return Make(ParamContents_Fw000.GRAPH_MONITOR_ADDR2,
            numericRange: new ParamRange(0, 32767),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0137_Name,
            description: "",
            support: allIf);
    });

    Add(d, ParamContents_Fw000.GRAPH_MONITOR_ADDR3, ctx =>
    {
        bool available = (ctx.FirmwareMain >= 220);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.GRAPH_MONITOR_ADDR3, ctx);

        return Make(ParamContents_Fw000.GRAPH_MONITOR_ADDR3,
            numericRange: new ParamRange(0, 32767),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0138_Name,
            description: "",
            support: allIf);
    });

    Add(d, ParamContents_Fw000.GRAPH_MONITOR_ADDR4, ctx =>
    {
        bool available = (ctx.FirmwareMain >= 220);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.GRAPH_MONITOR_ADDR4, ctx);

        return Make(ParamContents_Fw000.GRAPH_MONITOR_ADDR4,
            numericRange: new ParamRange(0, 32767),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0139_Name,
            description: "",
            support: allIf);
    });

    // ---------- No.140 ----------
    Add(d, ParamContents_Fw000.PARAM_140, ctx =>
    {
        // Shown from 212. Below 220 it is the shift pulse upper half with 0..9999; from 220 it is
        // the graph monitor type with 0..32767 and an empty description.
        bool available = (ctx.FirmwareMain >= 212);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.PARAM_140, ctx);

        bool lt220 = (ctx.FirmwareMain < 220);
        return Make(ParamContents_Fw000.PARAM_140,
            numericRange: lt220 ? new ParamRange(0, 9999) : new ParamRange(0, 32767),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: lt220 ? ParamInfo_No0140_Name_ShiftPulseUpper : ParamInfo_No0140_Name_GraphMonitorType,
            description: lt220 ? ParamInfo_No0140_Desc_ShiftPulse : "",
            support: allIf);
    });

    // ---------- No.141 ----------
    Add(d, ParamContents_Fw000.ORIGIN_SHIFT_PULSE_LOWER, ctx =>
    {
        // Only the 212..219 window: 211 and 220 both give the placeholder, in every mode.
        bool available = (ctx.FirmwareMain >= 212 && ctx.FirmwareMain < 220);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.ORIGIN_SHIFT_PULSE_LOWER, ctx);

        return Make(ParamContents_Fw000.ORIGIN_SHIFT_PULSE_LOWER,
            numericRange: new ParamRange(0, 9999),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0141_Name,
            description: ParamInfo_No0141_Desc,
            support: allIf);
    });

    // ---------- No.144, No.145, No.146, No.149 ----------
    Add(d, ParamContents_Fw000.AUTOTUNE_MEAS_TIME, ctx =>
    {
        // From 202, and only below 209 or in developer mode; the hint is Hidden in 209..219. For
        // example, 201 gives a placeholder, 205 gives a plain entry, and 215 developer gives
        // Hidden.
        bool available = (ctx.FirmwareMain >= 202) && !(ctx.FirmwareMain >= 209 && !ctx.IsDeveloperMode);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.AUTOTUNE_MEAS_TIME, ctx);

        return Make(ParamContents_Fw000.AUTOTUNE_MEAS_TIME,
            numericRange: new ParamRange(50, 300),
            rangeText: null,
            defaultText: "0",
            hint: (ctx.FirmwareMain >= 209 && ctx.FirmwareMain < 220) ? UiHint.Hidden : UiHint.None,
            name: ParamInfo_No0144_Name,
            description: ParamInfo_CommonDesc_AutoTuneMeasuringTime,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.TOTAL_GAIN_COEF, ctx =>
    {
        bool available = (ctx.FirmwareMain >= 202) && !(ctx.FirmwareMain >= 209 && !ctx.IsDeveloperMode);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.TOTAL_GAIN_COEF, ctx);

        // Same availability and hint rule as AUTOTUNE_MEAS_TIME, with range 1..30000.
        return Make(ParamContents_Fw000.TOTAL_GAIN_COEF,
            numericRange: new ParamRange(1, 30000),
            rangeText: null,
            defaultText: "0",
            hint: (ctx.FirmwareMain >= 209 && ctx.FirmwareMain < 220) ? UiHint.Hidden : UiHint.None,
            name: ParamInfo_No0145_Name,
            description: ParamInfo_No0145_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.INTEGRAL_GAIN_COEF, ctx =>
    {
        bool available = (ctx.FirmwareMain >= 202) && !(ctx.FirmwareMain >= 209 && !ctx.IsDeveloperMode);
        if (!available) return MakeReservedInfo(ParamContents_Fw000.INTEGRAL_GAIN_COEF, ctx);

        return Make(ParamContents_Fw000.INTEGRAL_GAIN_COEF,
            numericRange: new ParamRange(1, 30000),
            rangeText: null,
            defaultText: "0",
            hint: (ctx.FirmwareMain >= 209 && ctx.FirmwareMain < 220) ? UiHint.Hidden : UiHint.None,
            name: ParamInfo_No0146_Name,
            description: ParamInfo_No0146_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.ELECTRONIC_THERMAL_MODE, ctx =>
    {
        // Developer mode on firmware 210 or 211 only. Every other version and mode gets the
        // placeholder.
        bool available = ctx.IsDeveloperMode && ctx.FirmwareMain >= 210 && ctx.FirmwareMain <= 211;
        if (!available) return MakeReservedInfo(ParamContents_Fw000.ELECTRONIC_THERMAL_MODE, ctx);

        return Make(ParamContents_Fw000.ELECTRONIC_THERMAL_MODE,
            numericRange: new ParamRange(1, 30000),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.Hidden,
            name: ParamInfo_No0149_Name,
            description: ParamInfo_No0149_Desc,
            support: allIf);
    });

    // ---------- No.150 ----------
    Add(d, ParamContents_Fw000.PARAM_150, ctx =>
    {
        // Shown from 210. Below 220 the entry is the thermal time (11..65535, HighlightYellow);
        // from 220 it is the motor resistance upper half (-32768..32767).
        if (ctx.FirmwareMain < 210) return MakeReservedInfo(ParamContents_Fw000.PARAM_150, ctx);

        bool lt220 = (ctx.FirmwareMain < 220);
        return Make(ParamContents_Fw000.PARAM_150,
            numericRange: lt220 ? new ParamRange(11, 65535) : new ParamRange(-32768, 32767),
            rangeText: null,
            defaultText: ParamInfo_Default_ProductSpecific,
            hint: lt220 ? UiHint.HighlightYellow : UiHint.None,
            name: lt220 ? ParamInfo_No0150_Name_ThermalTime : ParamInfo_No0150_Name_MotorResistanceUpper,
            description: lt220 ? ParamInfo_No0150_Desc_ThermalTime : ParamInfo_No0150_Desc_MotorResistance,
            support: allIf);
    });

    // ---------- No.151..No.161（v220以降） ----------
    Add(d, ParamContents_Fw000.MOTOR_RES_LOWER, ctx =>
    {
        // From 220 for everyone, signed 16-bit bounds with default 100; below 220 the placeholder.
        if (ctx.FirmwareMain < 220) return MakeReservedInfo(ParamContents_Fw000.MOTOR_RES_LOWER, ctx);

        return Make(ParamContents_Fw000.MOTOR_RES_LOWER,
            numericRange: new ParamRange(-32768, 32767),
            rangeText: null,
            defaultText: "100",
            hint: UiHint.None,
            name: ParamInfo_No0151_Name,
            description: ParamInfo_No0151_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.MOTOR_LD_UPPER, ctx =>
    {
        if (ctx.FirmwareMain < 220) return MakeReservedInfo(ParamContents_Fw000.MOTOR_LD_UPPER, ctx);

        // Same 220 gate and signed bounds as MOTOR_RES_LOWER, with default 100.
        return Make(ParamContents_Fw000.MOTOR_LD_UPPER,
            numericRange: new ParamRange(-32768, 32767),
            rangeText: null,
            defaultText: "100",
            hint: UiHint.None,
            name: ParamInfo_No0152_Name,
            description: ParamInfo_No0152_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.MOTOR_LD_LOWER, ctx =>
    {
        if (ctx.FirmwareMain < 220) return MakeReservedInfo(ParamContents_Fw000.MOTOR_LD_LOWER, ctx);

        return Make(ParamContents_Fw000.MOTOR_LD_LOWER,
            numericRange: new ParamRange(-32768, 32767),
            rangeText: null,
            defaultText: "100",
            hint: UiHint.None,
            name: ParamInfo_No0153_Name,
            description: ParamInfo_No0153_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.MOTOR_LQ_UPPER, ctx =>
    {
        if (ctx.FirmwareMain < 220) return MakeReservedInfo(ParamContents_Fw000.MOTOR_LQ_UPPER, ctx);

        // Same 220 gate and signed bounds; the default changes to 0 for this and the following
        // entries.
        return Make(ParamContents_Fw000.MOTOR_LQ_UPPER,
            numericRange: new ParamRange(-32768, 32767),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0154_Name,
            description: ParamInfo_No0154_Desc,
            support: allIf);
    });

    // ---------- No.155 ----------
    Add(d, ParamContents_Fw000.PARAM_155, ctx =>
    {
        // v211以降で 155 に再配置
        if (ctx.FirmwareMain < 211) return MakeReservedInfo(ParamContents_Fw000.PARAM_155, ctx);

        // Nothing below 211 gets here. For 211..219 the entry is developer-only command mode, and
        // from 220 it is shown to everyone with signed bounds and Hidden.
        bool lt220 = (ctx.FirmwareMain < 220);
        if (lt220)
        {
            // Non-developers on 211..219 get the placeholder; developers see command mode with
            // 0..1.
            if (!ctx.IsDeveloperMode) return MakeReservedInfo(ParamContents_Fw000.PARAM_155, ctx);

            return Make(ParamContents_Fw000.PARAM_155,
                numericRange: new ParamRange(0, 1),
                rangeText: null,
                defaultText: "0",
                hint: UiHint.None,
                name: ParamInfo_No0155_Name_CommandMode,
                description: ParamInfo_No0155_Desc_CommandMode,
                support: allIf);
        }
        else
        {
            // 220以降は予備
            return Make(ParamContents_Fw000.PARAM_155,
                numericRange: new ParamRange(-32768, 32767),
                rangeText: null,
                defaultText: "0",
                hint: UiHint.Hidden,
                name: ParamInfo_No0155_Name,
                description: ParamInfo_No0155_Desc,
                support: allIf);
        }
    });

    Add(d, ParamContents_Fw000.FLUX_UPPER, ctx =>
    {
        if (ctx.FirmwareMain < 220) return MakeReservedInfo(ParamContents_Fw000.FLUX_UPPER, ctx);

        // The flux, inertia and torque constant halves share the same 220 gate, signed 16-bit
        // bounds and default 0.
        return Make(ParamContents_Fw000.FLUX_UPPER,
            numericRange: new ParamRange(-32768, 32767),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0156_Name,
            description: ParamInfo_No0156_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.FLUX_LOWER, ctx =>
    {
        if (ctx.FirmwareMain < 220) return MakeReservedInfo(ParamContents_Fw000.FLUX_LOWER, ctx);

        return Make(ParamContents_Fw000.FLUX_LOWER,
            numericRange: new ParamRange(-32768, 32767),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0157_Name,
            description: ParamInfo_No0157_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.INERTIA_UPPER, ctx =>
    {
        if (ctx.FirmwareMain < 220) return MakeReservedInfo(ParamContents_Fw000.INERTIA_UPPER, ctx);

        return Make(ParamContents_Fw000.INERTIA_UPPER,
            numericRange: new ParamRange(-32768, 32767),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0158_Name,
            description: ParamInfo_No0158_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.INERTIA_LOWER, ctx =>
    {
        if (ctx.FirmwareMain < 220) return MakeReservedInfo(ParamContents_Fw000.INERTIA_LOWER, ctx);

        return Make(ParamContents_Fw000.INERTIA_LOWER,
            numericRange: new ParamRange(-32768, 32767),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0159_Name,
            description: ParamInfo_No0159_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.TORQUE_CONST_UPPER, ctx =>
    {
        if (ctx.FirmwareMain < 220) return MakeReservedInfo(ParamContents_Fw000.TORQUE_CONST_UPPER, ctx);

        return Make(ParamContents_Fw000.TORQUE_CONST_UPPER,
            numericRange: new ParamRange(-32768, 32767),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0160_Name,
            description: ParamInfo_No0160_Desc,
            support: allIf);
    });

    Add(d, ParamContents_Fw000.TORQUE_CONST_LOWER, ctx =>
    {
        if (ctx.FirmwareMain < 220) return MakeReservedInfo(ParamContents_Fw000.TORQUE_CONST_LOWER, ctx);

        return Make(ParamContents_Fw000.TORQUE_CONST_LOWER,
            numericRange: new ParamRange(-32768, 32767),
            rangeText: null,
            defaultText: "0",
            hint: UiHint.None,
            name: ParamInfo_No0161_Name,
            description: ParamInfo_No0161_Desc,
            support: allIf);
    });

    // Returned through the read-only dictionary interface, so callers of ResolveOrReserved and
    // EnumerateDefined cannot add or replace resolvers.
    return d;
}
/// <summary>
/// No.80..No.84（AlarmHistory）共通の説明文
/// </summary>
internal static string BuildAlarmHistoryDescription(ParameterInfoContext ctx)
{
    // The version check uses FirmwareSub as well. 199 gives the Lt200 texts; 207, and 208 with sub
    // 0, give the 200..208 band; 208 with sub 1 and 209 give the Ge208 texts. Each band then picks
    // the developer or user variant.
    if (ctx.FirmwareMain < 200)
    {
        return ctx.IsDeveloperMode
            ? ParamInfo_CommonDesc_AlarmHistory_Lt200_Dev
            : ParamInfo_CommonDesc_AlarmHistory_Lt200_User;
    }

    // Only firmware 208 looks at FirmwareSub: a sub below 1 keeps the earlier band, and any higher
    // sub moves on to Ge208.
    if (ctx.FirmwareMain < 208 || (ctx.FirmwareMain == 208 && ctx.FirmwareSub < 1))
    {
        return ctx.IsDeveloperMode
            ? ParamInfo_CommonDesc_AlarmHistory_Ge200_Lt208_Dev
            : ParamInfo_CommonDesc_AlarmHistory_Ge200_Lt208_User;
    }

    return ctx.IsDeveloperMode
        ? ParamInfo_CommonDesc_AlarmHistory_Ge208_Dev
        : ParamInfo_CommonDesc_AlarmHistory_Ge208_User;
}

internal static string BuildLimitAlarmDescription(ParameterInfoContext ctx)
{
    // No developer-mode split here: only 200 and later versus below 200.
    return (ctx.FirmwareMain >= 200)
        ? ParamInfo_CommonDesc_LimitAlarm_Ge200
        : ParamInfo_CommonDesc_LimitAlarm_Lt200;
}

internal static string BuildAlarmDescription(ParameterInfoContext ctx)
{
    // Two version bands, split at 200, each with a developer and a user text; FirmwareSub is not
    // read.
    if (ctx.FirmwareMain < 200)
    {
        return ctx.IsDeveloperMode
            ? ParamInfo_CommonDesc_Alarm_Lt200_Dev
            : ParamInfo_CommonDesc_Alarm_Lt200_User;
    }

    return ctx.IsDeveloperMode
        ? ParamInfo_CommonDesc_Alarm_Ge200_Dev
        : ParamInfo_CommonDesc_Alarm_Ge200_User;
}
}
