/*
 * Turns one animation-set record, a string-keyed dictionary of raw values, into lookup tables for
 * three sprite layers named main, base and shadow. Each layer holds, per animation type, a
 * parameters definition and a 2D offset. The constructor sizes every table to the number of
 * EntityAnimationType members and fills the shared sprite-suffix table on first use. It then hands
 * the record to Deserialize, which resolves each animation id through the supplied dictionary of
 * parameter definitions and parses each "x,y" offset. After construction the tables are only read,
 * through getters that index them by the enum's integer value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Each instance keeps six parallel arrays of the same length, one slot per enum member. A slot the
/// record never names keeps its default: null for parameters and (0,0) for offsets. Callers of the
/// parameter getters must therefore handle null.
/// </summary>
public class EntityAnimationSetDefinition {

    /// <summary>
    /// Shared by all instances and filled by the first constructor call, with one entry per enum
    /// member. The None slot holds an empty string and every other slot an underscore plus the name
    /// from GetSpriteStringForType, for example "_walk-happy" for WalkHappy. It stays null until an
    /// instance is built.
    /// </summary>
    private static string[] SPRITE_SUFFIXES;

    /// <summary>
    /// The integer value of each member is its slot in every table and in the suffix table, from
    /// None at 0 to Panic at 10, so members must keep their order. A new member also needs its own
    /// keys read in Deserialize and, unless it should map to "idle", a case in
    /// GetSpriteStringForType.
    /// </summary>
    public enum EntityAnimationType {
        None,
        Attack,
        Dance,
        Idle,
        Run,
        Walk,
        WalkHappy,
        WalkSad,
        Jump,
        Interaction,
        Panic
    }

    /// <summary>
    /// Taken from the "animSetId" entry; stays null when the record lacks that key.
    /// </summary>
    public string Id { get; set; }
    /// <summary>
    /// Indexed by (int)EntityAnimationType; a slot is set only when the record names an id that
    /// animationDic contains.
    /// </summary>
    private EntityAnimationParametersDefinition[] MainAnimationParameters { get; set; }
    /// <summary>
    /// Parallel to MainAnimationParameters; a slot stays Vector2.zero unless a two-part offset
    /// string is found for it.
    /// </summary>
    private Vector2[] MainOffsets { get; set; }
    /// <summary>
    /// Same layout and fill rules as the main tables, read from the keys that start with "base".
    /// </summary>
    private EntityAnimationParametersDefinition[] BaseAnimationParameters { get; set; }
    private Vector2[] BaseOffsets { get; set; }
    /// <summary>
    /// Same layout and fill rules as the main tables, read from the keys that start with "shadow".
    /// </summary>
    private EntityAnimationParametersDefinition[] ShadowAnimationParameters { get; set; }
    private Vector2[] ShadowOffsets { get; set; }

    #region Construction

    /// <summary>
    /// Expects a non-null record and a non-null id-to-parameters dictionary, since Deserialize
    /// calls methods on both without checks.
    /// </summary>
    public EntityAnimationSetDefinition(Dictionary<string, object> definition,
        Dictionary<string, EntityAnimationParametersDefinition> animationDic) {

        // Eleven with the current enum, so each array has slots 0 to 10. Sizing by the name count
        // relies on the members keeping the default consecutive values starting at zero.
        int animTypes = Enum.GetNames(typeof(EntityAnimationType)).Length;
        MainAnimationParameters = new EntityAnimationParametersDefinition[animTypes];
        MainOffsets = new Vector2[animTypes];
        BaseAnimationParameters = new EntityAnimationParametersDefinition[animTypes];
        BaseOffsets = new Vector2[animTypes];
        ShadowAnimationParameters = new EntityAnimationParametersDefinition[animTypes];
        ShadowOffsets = new Vector2[animTypes];

        // Only the first construction builds the suffixes; later instances reuse them, and the
        // table is not changed afterwards.
        if (SPRITE_SUFFIXES == null) {
            SPRITE_SUFFIXES = new string[animTypes];
            for (int i = 0; i < animTypes; i++) {
                // None gets an empty suffix because GetSpriteStringForType would otherwise fall
                // through to its default and give it "_idle".
                if (i == (int)EntityAnimationType.None) {
                    SPRITE_SUFFIXES[i] = string.Empty;
                } else {
                    // Idle has no case of its own in GetSpriteStringForType and gets "_idle"
                    // through its default branch.
                    SPRITE_SUFFIXES[i] = "_" + GetSpriteStringForType((EntityAnimationType)i);
                }
            }
        }

        // Runs only after the arrays exist, since every assignment writes into them by index.
        Deserialize(definition, animationDic);
    }

    /// <summary>
    /// Reads keys made of a layer plus a type name, such as "mainRun", for the parameter id, and
    /// the same key plus "Offset", such as "mainRunOffset", for the offset. Every key is optional
    /// and each one writes a different slot, so the order of the blocks does not change the result.
    /// Attack through Jump are read inline, while Interaction and Panic go through the two helpers,
    /// which apply the same rules.
    /// </summary>
    private void Deserialize(Dictionary<string, object> definition, 
        Dictionary<string, EntityAnimationParametersDefinition> animationDic) {
        
        // Reused as the out target of every TryGetValue; each lookup overwrites it, so nothing
        // carries over between blocks.
        object value = null;

        // Convert.ToString turns a non-string value, such as a number, into its text form.
        if (definition.TryGetValue("animSetId", out value)) {
            Id = Convert.ToString(value);
        }

        // The record stores an id, not the parameters themselves. For example, "mainAttack" set to
        // "a1" fills the Attack slot only if animationDic has an "a1" key.
        if (definition.TryGetValue("mainAttack", out value)) {
            string animId = Convert.ToString(value);
            // An id that animationDic lacks is skipped without error, so the slot stays null just
            // as if the key were missing.
            if (animationDic.ContainsKey(animId)) {
                MainAnimationParameters[(int)EntityAnimationType.Attack] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("mainAttackOffset", out value)) {
            string offsetString = Convert.ToString(value);
            // The offset text must be "x,y". For example, "1.5,-2" gives (1.5, -2). A string with
            // one part or with three or more parts is skipped and leaves (0,0). Parsing goes
            // through Convert.ToSingle with the invariant culture, so the decimal separator is
            // always a dot.
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                MainOffsets[(int)EntityAnimationType.Attack] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        // Base layer for Attack: the same id lookup, stored in BaseAnimationParameters.
        if (definition.TryGetValue("baseAttack", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                BaseAnimationParameters[(int)EntityAnimationType.Attack] = animationDic[animId];
            }
        }
        // Follows the same "x,y" rule as the main offset above. A part that is not a number, as in
        // ",2" or "a,b", makes Convert.ToSingle throw FormatException out of the constructor.
        if (definition.TryGetValue("baseAttackOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                BaseOffsets[(int)EntityAnimationType.Attack] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        // Shadow layer for Attack. It is filled independently of the main and base layers, so any
        // of the three may be null while the others are set.
        if (definition.TryGetValue("shadowAttack", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                ShadowAnimationParameters[(int)EntityAnimationType.Attack] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("shadowAttackOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                ShadowOffsets[(int)EntityAnimationType.Attack] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }

        // The Idle blocks follow the Attack pattern for all three layers and write slot 3.
        if (definition.TryGetValue("mainIdle", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                MainAnimationParameters[(int)EntityAnimationType.Idle] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("mainIdleOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                MainOffsets[(int)EntityAnimationType.Idle] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("baseIdle", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                BaseAnimationParameters[(int)EntityAnimationType.Idle] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("baseIdleOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                BaseOffsets[(int)EntityAnimationType.Idle] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("shadowIdle", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                ShadowAnimationParameters[(int)EntityAnimationType.Idle] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("shadowIdleOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                ShadowOffsets[(int)EntityAnimationType.Idle] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }

        // Dance writes slot 2. Its block comes after Idle even though Dance precedes Idle in the
        // enum; this does not matter because each block indexes by the enum value.
        if (definition.TryGetValue("mainDance", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                MainAnimationParameters[(int)EntityAnimationType.Dance] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("mainDanceOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                MainOffsets[(int)EntityAnimationType.Dance] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("baseDance", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                BaseAnimationParameters[(int)EntityAnimationType.Dance] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("baseDanceOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                BaseOffsets[(int)EntityAnimationType.Dance] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("shadowDance", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                ShadowAnimationParameters[(int)EntityAnimationType.Dance] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("shadowDanceOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                ShadowOffsets[(int)EntityAnimationType.Dance] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }

        // Run writes slot 4 of each layer.
        if (definition.TryGetValue("mainRun", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                MainAnimationParameters[(int)EntityAnimationType.Run] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("mainRunOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                MainOffsets[(int)EntityAnimationType.Run] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("baseRun", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                BaseAnimationParameters[(int)EntityAnimationType.Run] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("baseRunOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                BaseOffsets[(int)EntityAnimationType.Run] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("shadowRun", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                ShadowAnimationParameters[(int)EntityAnimationType.Run] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("shadowRunOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                ShadowOffsets[(int)EntityAnimationType.Run] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }

        // Walk writes slot 5; its keys are "mainWalk", "baseWalk", "shadowWalk" and their "Offset"
        // forms.
        if (definition.TryGetValue("mainWalk", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                MainAnimationParameters[(int)EntityAnimationType.Walk] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("mainWalkOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                MainOffsets[(int)EntityAnimationType.Walk] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("baseWalk", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                BaseAnimationParameters[(int)EntityAnimationType.Walk] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("baseWalkOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                BaseOffsets[(int)EntityAnimationType.Walk] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("shadowWalk", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                ShadowAnimationParameters[(int)EntityAnimationType.Walk] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("shadowWalkOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                ShadowOffsets[(int)EntityAnimationType.Walk] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }

        // WalkHappy keys use the enum name, as in "mainWalkHappy", while the sprite suffix for
        // this type is "_walk-happy". The record keys and the sprite names are independent of each
        // other.
        if (definition.TryGetValue("mainWalkHappy", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                MainAnimationParameters[(int)EntityAnimationType.WalkHappy] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("mainWalkHappyOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                MainOffsets[(int)EntityAnimationType.WalkHappy] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("baseWalkHappy", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                BaseAnimationParameters[(int)EntityAnimationType.WalkHappy] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("baseWalkHappyOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                BaseOffsets[(int)EntityAnimationType.WalkHappy] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("shadowWalkHappy", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                ShadowAnimationParameters[(int)EntityAnimationType.WalkHappy] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("shadowWalkHappyOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                ShadowOffsets[(int)EntityAnimationType.WalkHappy] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }

        // WalkSad writes slot 7 of each layer.
        if (definition.TryGetValue("mainWalkSad", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                MainAnimationParameters[(int)EntityAnimationType.WalkSad] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("mainWalkSadOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                MainOffsets[(int)EntityAnimationType.WalkSad] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("baseWalkSad", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                BaseAnimationParameters[(int)EntityAnimationType.WalkSad] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("baseWalkSadOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                BaseOffsets[(int)EntityAnimationType.WalkSad] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("shadowWalkSad", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                ShadowAnimationParameters[(int)EntityAnimationType.WalkSad] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("shadowWalkSadOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                ShadowOffsets[(int)EntityAnimationType.WalkSad] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }

        // Jump writes slot 8; it is the last type read inline.
        if (definition.TryGetValue("mainJump", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                MainAnimationParameters[(int)EntityAnimationType.Jump] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("mainJumpOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                MainOffsets[(int)EntityAnimationType.Jump] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("baseJump", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                BaseAnimationParameters[(int)EntityAnimationType.Jump] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("baseJumpOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                BaseOffsets[(int)EntityAnimationType.Jump] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
        if (definition.TryGetValue("shadowJump", out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                ShadowAnimationParameters[(int)EntityAnimationType.Jump] = animationDic[animId];
            }
        }
        if (definition.TryGetValue("shadowJumpOffset", out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                ShadowOffsets[(int)EntityAnimationType.Jump] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }

        // Interaction (slot 9) uses the helpers: three parameter lookups, then three offsets, with
        // the same result the inline blocks would give.
        SetupAnimationParams(definition, animationDic, out value, "mainInteraction", MainAnimationParameters, EntityAnimationType.Interaction);
        SetupAnimationParams(definition, animationDic, out value, "baseInteraction", BaseAnimationParameters, EntityAnimationType.Interaction);
        SetupAnimationParams(definition, animationDic, out value, "shadowInteraction", ShadowAnimationParameters, EntityAnimationType.Interaction);
        SetupAnimationOffsets(definition, out value, "mainInteractionOffset", MainOffsets, EntityAnimationType.Interaction);
        SetupAnimationOffsets(definition, out value, "baseInteractionOffset", BaseOffsets, EntityAnimationType.Interaction);
        SetupAnimationOffsets(definition, out value, "shadowInteractionOffset", ShadowOffsets, EntityAnimationType.Interaction);
        
        // Panic (slot 10) follows the same helper pattern. None (slot 0) is never read from the
        // record, so its slots always hold null and (0,0).
        SetupAnimationParams(definition, animationDic, out value, "mainPanic", MainAnimationParameters, EntityAnimationType.Panic);
        SetupAnimationParams(definition, animationDic, out value, "basePanic", BaseAnimationParameters, EntityAnimationType.Panic);
        SetupAnimationParams(definition, animationDic, out value, "shadowPanic", ShadowAnimationParameters, EntityAnimationType.Panic);
        SetupAnimationOffsets(definition, out value, "mainPanicOffset", MainOffsets, EntityAnimationType.Panic);
        SetupAnimationOffsets(definition, out value, "basePanicOffset", BaseOffsets, EntityAnimationType.Panic);
        SetupAnimationOffsets(definition, out value, "shadowPanicOffset", ShadowOffsets, EntityAnimationType.Panic);
    }

    /// <summary>
    /// Looks up sqlTag in the record and converts the found value to an id string. When
    /// animationDic has that id, it stores the definition at paramsArray[(int)type]. Because it
    /// writes into the array it is given, passing MainAnimationParameters updates this instance's
    /// main table in place. value receives whatever TryGetValue found, or null.
    /// </summary>
    private void SetupAnimationParams(Dictionary<string, object> definition,
                                        Dictionary<string, EntityAnimationParametersDefinition> animationDic,
                                        out object value,
                                        string sqlTag,
                                        EntityAnimationParametersDefinition[] paramsArray,
                                        EntityAnimationType type) {
        if (definition.TryGetValue(sqlTag, out value)) {
            string animId = Convert.ToString(value);
            if (animationDic.ContainsKey(animId)) {
                paramsArray[(int)type] = animationDic[animId];
            }
        }
    }

    /// <summary>
    /// Uses the same "x,y" parsing as the inline offset blocks. For example, "0.25,3" stores (0.25,
    /// 3) at offsetsArray[(int)type]. A string that splits into any count other than two is
    /// skipped, and a non-numeric part throws FormatException.
    /// </summary>
    private void SetupAnimationOffsets(Dictionary<string, object> definition,
                                        out object value,
                                        string sqlTag,
                                        Vector2[] offsetsArray,
                                        EntityAnimationType type) {
        if (definition.TryGetValue(sqlTag, out value)) {
            string offsetString = Convert.ToString(value);
            string[] offsets = offsetString.Split(new char[] { ',' });
            if (offsets.Length == 2) {
                offsetsArray[(int)type] = new Vector2(Convert.ToSingle(offsets[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(offsets[1], CultureInfo.InvariantCulture));
            }
        }
    }

    #endregion

    /// <summary>
    /// Reads the static table, so at least one instance must be constructed first; before that the
    /// table is null and the call throws NullReferenceException. WalkSad gives "_walk-sad" and None
    /// gives an empty string. A value outside 0 to 10 throws IndexOutOfRangeException.
    /// </summary>
    public static string GetSpriteSuffix(EntityAnimationType type) {
        return SPRITE_SUFFIXES[(int)type];
    }

    /// <summary>
    /// Returns null for None and for any type the record did not set or whose id animationDic
    /// lacked. A value cast from outside 0 to 10 throws IndexOutOfRangeException.
    /// </summary>
    public EntityAnimationParametersDefinition GetMainAnimationParameters(EntityAnimationType type) {
        return MainAnimationParameters[(int)type];
    }

    /// <summary>
    /// Returns (0,0) for types with no offset in the record.
    /// </summary>
    public Vector2 GetMainSpriteOffset(EntityAnimationType type) {
        return MainOffsets[(int)type];
    }

    /// <summary>
    /// Base-layer counterpart of GetMainAnimationParameters, with the same null and range rules.
    /// </summary>
    public EntityAnimationParametersDefinition GetBaseAnimationParameters(EntityAnimationType type) {
        return BaseAnimationParameters[(int)type];
    }

    /// <summary>
    /// Base-layer offset, (0,0) when unset.
    /// </summary>
    public Vector2 GetBaseSpriteOffset(EntityAnimationType type) {
        return BaseOffsets[(int)type];
    }

    /// <summary>
    /// Shadow-layer parameters, null when unset.
    /// </summary>
    public EntityAnimationParametersDefinition GetShadowAnimationParameters(EntityAnimationType type) {
        return ShadowAnimationParameters[(int)type];
    }

    /// <summary>
    /// Shadow-layer offset, (0,0) when unset.
    /// </summary>
    public Vector2 GetShadowSpriteOffset(EntityAnimationType type) {
        return ShadowOffsets[(int)type];
    }

    /// <summary>
    /// Maps a type to the lowercase sprite name used to build the suffix table. Two-word types use
    /// a hyphen, as in "walk-sad".
    /// </summary>
    public static string GetSpriteStringForType(EntityAnimationType type) {
        switch (type) {
            case EntityAnimationType.Attack:
                return "attack";
            case EntityAnimationType.Dance:
                return "dance";
            case EntityAnimationType.Run:
                return "run";
            case EntityAnimationType.Walk:
                return "walk";
            case EntityAnimationType.WalkHappy:
                return "walk-happy";
            case EntityAnimationType.WalkSad:
                return "walk-sad";
            case EntityAnimationType.Jump:
                return "jump";
            case EntityAnimationType.Interaction:
                return "interaction";
            case EntityAnimationType.Panic:
                return "panic";
            // Covers Idle, None and any integer cast to the enum that matches no case, so all of
            // them give "idle". The constructor overrides this for None with an empty suffix.
            default:
                return "idle";
        }
    }
}
