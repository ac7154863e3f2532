/*
 * Holds static lookup tables for thirty reaction keys, and none of it runs logic; every table is
 * built once when the class is first used. Per key there are sticker frame file names in three
 * groups, a float in FrameRate, an integer pair in Icon, and a rectangle inside the sticker square
 * in ArtBounds. A subset of those keys sits in MomentOnce, and a separate list holds particle file
 * names. The four dictionaries list the same keys in the same order and compare them ordinally, so
 * every lookup is exact and case-sensitive.
 */
using System;
using System.Collections.Generic;

namespace LobbyReactions.UI;

internal static class ReactionArt
{
    /// <summary>
    /// Each prefix ends with a dot, so appending a bare name from the tables below, such as
    /// loot_a_1.png, gives LobbyReactions.ReactionStickers.loot_a_1.png; none of the stored names
    /// already carries a prefix.
    /// </summary>
    internal const string StickerPrefix = "LobbyReactions.ReactionStickers.";
    internal const string ParticlePrefix = "LobbyReactions.ReactionParticles.";
    internal const string SoundPrefix = "LobbyReactions.ReactionSounds.";
    /// <summary>
    /// Side length of the square sticker art; every ArtBounds coordinate lies between 2 and 318,
    /// inside this size.
    /// </summary>
    internal const int StickerSize = 320;
    /// <summary>
    /// Side length for particle art, kept apart from StickerSize; the Particles list below holds
    /// those file names.
    /// </summary>
    internal const int ParticleSize = 96;
    /// <summary>
    /// Each key maps to exactly three non-empty groups of names, following the key_a_n, key_b_n and
    /// key_c_n patterns, and group lengths vary per key. For example, loot has 2, 4 and 2 names
    /// (eight frames in all), while help has 1, 3 and 1. With the ordinal comparer, "Loot" misses
    /// where "loot" hits, and the indexer throws KeyNotFoundException on a miss.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, string[][]> Frames =
        new Dictionary<string, string[][]>(StringComparer.Ordinal)
        {
            ["loot"] = new string[][]{new string[]{"loot_a_1.png","loot_a_2.png"},new string[]{"loot_b_1.png","loot_b_2.png","loot_b_3.png","loot_b_4.png"},new string[]{"loot_c_1.png","loot_c_2.png"}},
            ["fire"] = new string[][]{new string[]{"fire_a_1.png","fire_a_2.png"},new string[]{"fire_b_1.png","fire_b_2.png","fire_b_3.png","fire_b_4.png"},new string[]{"fire_c_1.png"}},
            ["oops"] = new string[][]{new string[]{"oops_a_1.png","oops_a_2.png"},new string[]{"oops_b_1.png","oops_b_2.png","oops_b_3.png"},new string[]{"oops_c_1.png","oops_c_2.png"}},
            ["help"] = new string[][]{new string[]{"help_a_1.png"},new string[]{"help_b_1.png","help_b_2.png","help_b_3.png"},new string[]{"help_c_1.png"}},
            ["scared"] = new string[][]{new string[]{"scared_a_1.png","scared_a_2.png"},new string[]{"scared_b_1.png","scared_b_2.png","scared_b_3.png"},new string[]{"scared_c_1.png"}},
            ["run"] = new string[][]{new string[]{"run_a_1.png"},new string[]{"run_b_1.png","run_b_2.png","run_b_3.png","run_b_4.png"},new string[]{"run_c_1.png"}},
            ["rip"] = new string[][]{new string[]{"rip_a_1.png"},new string[]{"rip_b_1.png","rip_b_2.png","rip_b_3.png"},new string[]{"rip_c_1.png","rip_c_2.png"}},
            ["gg"] = new string[][]{new string[]{"gg_a_1.png"},new string[]{"gg_b_1.png","gg_b_2.png","gg_b_3.png"},new string[]{"gg_c_1.png","gg_c_2.png"}},
            ["clap"] = new string[][]{new string[]{"clap_a_1.png"},new string[]{"clap_b_1.png","clap_b_2.png","clap_b_3.png"},new string[]{"clap_c_1.png","clap_c_2.png"}},
            ["laugh"] = new string[][]{new string[]{"laugh_a_1.png"},new string[]{"laugh_b_1.png","laugh_b_2.png","laugh_b_3.png"},new string[]{"laugh_c_1.png"}},
            ["love"] = new string[][]{new string[]{"love_a_1.png"},new string[]{"love_b_1.png","love_b_2.png","love_b_3.png"},new string[]{"love_c_1.png"}},
            ["sleepy"] = new string[][]{new string[]{"sleepy_a_1.png"},new string[]{"sleepy_b_1.png","sleepy_b_2.png"},new string[]{"sleepy_c_1.png"}},
            ["question"] = new string[][]{new string[]{"question_a_1.png"},new string[]{"question_b_1.png","question_b_2.png"},new string[]{"question_c_1.png","question_c_2.png"}},
            ["mad"] = new string[][]{new string[]{"mad_a_1.png"},new string[]{"mad_b_1.png","mad_b_2.png","mad_b_3.png"},new string[]{"mad_c_1.png"}},
            ["angry"] = new string[][]{new string[]{"angry_a_1.png"},new string[]{"angry_b_1.png","angry_b_2.png","angry_b_3.png"},new string[]{"angry_c_1.png"}},
            ["duck"] = new string[][]{new string[]{"duck_a_1.png","duck_a_2.png"},new string[]{"duck_b_1.png","duck_b_2.png","duck_b_3.png"},new string[]{"duck_c_1.png","duck_c_2.png"}},
            ["boo"] = new string[][]{new string[]{"boo_a_1.png"},new string[]{"boo_b_1.png","boo_b_2.png","boo_b_3.png"},new string[]{"boo_c_1.png"}},
            ["aaaaa"] = new string[][]{new string[]{"aaaaa_a_1.png"},new string[]{"aaaaa_b_1.png","aaaaa_b_2.png"},new string[]{"aaaaa_c_1.png"}},
            ["yeeted"] = new string[][]{new string[]{"yeeted_a_1.png","yeeted_a_2.png","yeeted_a_3.png"},new string[]{"yeeted_b_1.png"},new string[]{"yeeted_c_1.png"}},
            ["mybad"] = new string[][]{new string[]{"mybad_a_1.png"},new string[]{"mybad_b_1.png","mybad_b_2.png"},new string[]{"mybad_c_1.png"}},
            ["holdthis"] = new string[][]{new string[]{"holdthis_a_1.png","holdthis_a_2.png"},new string[]{"holdthis_b_1.png","holdthis_b_2.png"},new string[]{"holdthis_c_1.png"}},
            ["bonk"] = new string[][]{new string[]{"bonk_a_1.png","bonk_a_2.png"},new string[]{"bonk_b_1.png","bonk_b_2.png"},new string[]{"bonk_c_1.png"}},
            ["teabag"] = new string[][]{new string[]{"teabag_a_1.png"},new string[]{"teabag_b_1.png","teabag_b_2.png"},new string[]{"teabag_c_1.png"}},
            ["sus"] = new string[][]{new string[]{"sus_a_1.png"},new string[]{"sus_b_1.png","sus_b_2.png"},new string[]{"sus_c_1.png"}},
            ["bruh"] = new string[][]{new string[]{"bruh_a_1.png"},new string[]{"bruh_b_1.png","bruh_b_2.png"},new string[]{"bruh_c_1.png"}},
            ["taxed"] = new string[][]{new string[]{"taxed_a_1.png","taxed_a_2.png"},new string[]{"taxed_b_1.png","taxed_b_2.png","taxed_b_3.png"},new string[]{"taxed_c_1.png"}},
            ["yoink"] = new string[][]{new string[]{"yoink_a_1.png"},new string[]{"yoink_b_1.png","yoink_b_2.png","yoink_b_3.png","yoink_b_4.png"},new string[]{"yoink_c_1.png"}},
            ["heavy"] = new string[][]{new string[]{"heavy_a_1.png"},new string[]{"heavy_b_1.png","heavy_b_2.png","heavy_b_3.png"},new string[]{"heavy_c_1.png"}},
            ["tiny"] = new string[][]{new string[]{"tiny_a_1.png"},new string[]{"tiny_b_1.png","tiny_b_2.png","tiny_b_3.png"},new string[]{"tiny_c_1.png"}},
            ["shh"] = new string[][]{new string[]{"shh_a_1.png"},new string[]{"shh_b_1.png","shh_b_2.png","shh_b_3.png"},new string[]{"shh_c_1.png"}}
        };
    /// <summary>
    /// One float per Frames key, from 1 for sleepy up to 12.5 for taxed; a key added to Frames
    /// without an entry here makes the indexer throw when read for that key.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, float> FrameRate =
        new Dictionary<string, float>(StringComparer.Ordinal)
        {
            ["loot"] = 9.6f,
            ["fire"] = 9.6f,
            ["oops"] = 5f,
            ["help"] = 3.33f,
            ["scared"] = 4.39f,
            ["run"] = 9.6f,
            ["rip"] = 4.8f,
            ["gg"] = 6.67f,
            ["clap"] = 1.67f,
            ["laugh"] = 4.55f,
            ["love"] = 2.5f,
            ["sleepy"] = 1f,
            ["question"] = 5f,
            ["mad"] = 4.55f,
            ["angry"] = 4f,
            ["duck"] = 10f,
            ["boo"] = 5f,
            ["aaaaa"] = 4.13f,
            ["yeeted"] = 5.45f,
            ["mybad"] = 4f,
            ["holdthis"] = 3.11f,
            ["bonk"] = 2.86f,
            ["teabag"] = 4.44f,
            ["sus"] = 2f,
            ["bruh"] = 3.45f,
            ["taxed"] = 12.5f,
            ["yoink"] = 4f,
            ["heavy"] = 3f,
            ["tiny"] = 3f,
            ["shh"] = 3f
        };
    /// <summary>
    /// Twelve keys, each also present in Frames; this is an array exposed as a read-only list, so a
    /// membership check such as Contains scans it linearly with case-sensitive string equality.
    /// </summary>
    internal static readonly IReadOnlyList<string> MomentOnce =
        new[]
        {
            "oops", "help", "clap", "duck", "boo", "yeeted",
            "holdthis", "bonk", "sus", "taxed", "yoink", "shh"
        };
    /// <summary>
    /// An unnamed integer pair per key, mostly (1, 1). The first element is 1 for every key except
    /// yeeted, where it is 0. The second element is 0 for holdthis and bonk, 2 for loot, fire, run,
    /// yeeted and yoink, and 1 elsewhere.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, (int, int)> Icon =
        new Dictionary<string, (int, int)>(StringComparer.Ordinal)
        {
            ["loot"] = (1, 2),
            ["fire"] = (1, 2),
            ["oops"] = (1, 1),
            ["help"] = (1, 1),
            ["scared"] = (1, 1),
            ["run"] = (1, 2),
            ["rip"] = (1, 1),
            ["gg"] = (1, 1),
            ["clap"] = (1, 1),
            ["laugh"] = (1, 1),
            ["love"] = (1, 1),
            ["sleepy"] = (1, 1),
            ["question"] = (1, 1),
            ["mad"] = (1, 1),
            ["angry"] = (1, 1),
            ["duck"] = (1, 1),
            ["boo"] = (1, 1),
            ["aaaaa"] = (1, 1),
            ["yeeted"] = (0, 2),
            ["mybad"] = (1, 1),
            ["holdthis"] = (1, 0),
            ["bonk"] = (1, 0),
            ["teabag"] = (1, 1),
            ["sus"] = (1, 1),
            ["bruh"] = (1, 1),
            ["taxed"] = (1, 1),
            ["yoink"] = (1, 2),
            ["heavy"] = (1, 1),
            ["tiny"] = (1, 1),
            ["shh"] = (1, 1)
        };
    /// <summary>
    /// One rectangle per key within the StickerSize square, with Left below Right and Top below
    /// Bottom in each entry. In every entry one axis spans the full 2 to 318 and the other is
    /// narrower, so each rectangle reaches two opposite edges less a two-unit margin.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, (int Left, int Top, int Right, int Bottom)> ArtBounds =
        new Dictionary<string, (int Left, int Top, int Right, int Bottom)>(StringComparer.Ordinal)
        {
            // Width is Right minus Left and height is Bottom minus Top. Loot is 316 wide (2 to
            // 318) and 310 tall (5 to 315), while fire is 201 wide (59 to 260) and 316 tall.
            ["loot"] = (2, 5, 318, 315),
            ["fire"] = (59, 2, 260, 318),
            ["oops"] = (2, 36, 318, 284),
            ["help"] = (30, 2, 291, 318),
            ["scared"] = (7, 2, 313, 318),
            ["run"] = (2, 28, 318, 292),
            ["rip"] = (2, 16, 318, 304),
            ["gg"] = (62, 2, 258, 318),
            ["clap"] = (53, 2, 267, 318),
            ["laugh"] = (39, 2, 281, 318),
            ["love"] = (2, 7, 318, 313),
            ["sleepy"] = (45, 2, 275, 318),
            ["question"] = (66, 2, 253, 318),
            ["mad"] = (76, 2, 244, 318),
            ["angry"] = (78, 2, 242, 318),
            ["duck"] = (14, 2, 306, 318),
            ["boo"] = (2, 49, 318, 271),
            ["aaaaa"] = (60, 2, 260, 318),
            ["yeeted"] = (31, 2, 289, 318),
            ["mybad"] = (2, 53, 318, 267),
            ["holdthis"] = (2, 12, 318, 308),
            ["bonk"] = (2, 5, 318, 315),
            ["teabag"] = (78, 2, 242, 318),
            ["sus"] = (32, 2, 288, 318),
            ["bruh"] = (13, 2, 308, 318),
            ["taxed"] = (16, 2, 304, 318),
            ["yoink"] = (2, 32, 318, 287),
            ["heavy"] = (2, 59, 318, 261),
            ["tiny"] = (17, 2, 303, 318),
            ["shh"] = (2, 31, 318, 289)
        };
    /// <summary>
    /// Thirteen particle file names with no key attached; nothing in these tables ties a particle
    /// to a reaction, and question.png only shares its stem with the question key.
    /// </summary>
    internal static readonly IReadOnlyList<string> Particles =
        new[]
        {
            "coin.png", "sparkle.png", "shard.png", "droplet.png", "dust.png",
            "wisp.png", "star.png", "steam.png", "z.png", "question.png",
            "ember.png", "confetti.png", "mote.png"
        };
}
