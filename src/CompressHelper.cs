/*
 * Packs a list of files into one or more pack files, unpacks them again, and writes an index of
 * where each file's bytes sit. Compress starts each pack with simulationHeadBytes. Then, for each
 * file, it writes a 4-byte name length, the name encoded with the GetKeyStr key, a 4-byte content
 * length and the content, and it starts a new pack once the stream reaches the size limit. Pack
 * names come from GetNewFilePath, which draws words from the shared static wordList. For files
 * chosen by IsNeedDealHead, the first unityHeadBytes.Length bytes are dropped when packing and
 * unityHeadBytes is put back when unpacking. DeCompress walks the same layout, decodes and checks
 * each name, and writes the files under the target folder; DeCompressFromByte and
 * DeCompressFromFile only load bytes into a MemoryStream for it.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

public class CompressHelper
{
    public static string GameName = "tjj";
    public static string GamePackageName = "tjj";
    public static string platform = "android";
    public static string strRate = "1";
    public static string enterStr = "Asset_XF_project007.cg";
    public static string normalConfigForStart = "normalConfigForStart";
    public static string projectionConfigForResName = "projectionConfigForResName";

    /// <summary>
    /// Cache filled on the first read of GetKeyStr and returned on every later read.
    /// </summary>
    private static string keyStr = string.Empty;
    /// <summary>
    /// Source bytes for GetKeyStr. That string is appended to each name before encoding and to each
    /// string hashed for the index, so packing and unpacking only agree while both see these same
    /// bytes.
    /// </summary>
    private static byte[] keyBytes = new byte[] { 80, 76, 65, 67, 69, 72, 79, 76, 68, 69, 82 };

    /// <summary>
    /// This field and the byte arrays below work like keyStr and keyBytes: each getter turns its
    /// array into a string on the first read and keeps it.
    /// </summary>
    private static string baseSettingJson = string.Empty;
    private static byte[] jsBsetting = new byte[] { 95, 98, 97, 115, 101, 95, 115, 101, 116, 116, 105, 110, 103, 46, 106, 115, 111, 110 };

    private static string versionJson = string.Empty;
    private static byte[] jsvs = new byte[] { 95, 118, 101, 114, 115, 105, 111, 110, 46, 106, 115, 111, 110};

    private static string firstSetupTag = string.Empty;
    private static byte[] firstSetupT = new byte[] { 102, 105, 114, 115, 116, 95, 115, 101, 116, 117, 112, 46, 116, 97, 103 };

    private static string subpackJson = string.Empty;
    private static byte[] subpackJs = new byte[] { 95, 115, 117, 98, 112, 97, 99, 107, 97, 103, 101, 46, 106, 115, 111, 110 };

    private static string resourcesAssets = string.Empty;
    private static byte[] resourceAt = new byte[] { 95, 114, 101, 115, 111, 117, 114, 99, 101, 115, 46, 97, 115, 115, 101, 116 };

    /// <summary>
    /// Width of each length prefix, written by Compress and read by DeCompress.
    /// BitConverter.GetBytes(int) yields 4 bytes, so any value above 4 would overrun the written array.
    /// </summary>
    public static int nameLen = 4;
    /// <summary>
    /// Unity asset file extra bytes
    /// </summary>
    public static byte[] unityHeadBytes = new byte[] { 85, 110, 105, 116, 121, 70, 83, 0, 0, 0, 0, 6, 53, 46, 120, 46, 120, 0, 53, 46, 52, 46, 54, 102, 51 };//"UnityFS5.x.x5.4.6f3"
    /// <summary>
    /// Written at the start of every pack by Compress and read past by DeCompress without being
    /// checked. Only its length of 31 bytes matters for reading, so the first entry's length prefix
    /// sits at offset 31.
    /// </summary>
    private static byte[] simulationHeadBytes = new byte[] { 85, 110, 105, 116, 121, 70, 83, 94, 64, 94, 64, 94, 64, 94, 64, 94, 70, 53, 46, 120, 46, 120, 94, 64, 53, 46, 52, 46, 54, 102, 51 };
    /// <summary>
    /// Created on the first GetMd5String call and reused by all later calls.
    /// </summary>
    static System.Security.Cryptography.MD5 resMd5;
    /// <summary>
    /// Pool of words for pack names. GetNewFilePath removes each word it uses, and because the list
    /// is static, removed words stay gone for later Compress calls in the same process. Once it is
    /// empty, packs are named by their index.
    /// </summary>
    static List<string> wordList =
        new List<string>()
        {
            "GraphicAdventure",
            "TextAdventure",
            "Doomlike",
            "FlightSim",
            "HiddenLevel",
            "Hint",
            "Joypad",
            "Joystick",
            "Level",
            "Moves",
            "Passord",
            "Playerkilling",
            "Puzzle",
            "Round",
            "Scaling",
            "Stage",
            "Storyline",
            "Walkthrough",
            "NetworkGames",
            "Bug",
            "Cheat",
            "ClockSpeed",
            "Code",
            "EasterEgg",
            "Engine",
            "View",
            "FirstPerson",
            "SecondPerson",
            "ThirdPerson",
            "FreeGuy",
            "Strength",
            "AgilityDexterity",
            "StaminaPatience",
            "Intellect",
            "Spirit",
            "Vigor",
            "VitalityVigor",
            "Willpower",
            "Cleansing",
            "Charmsty",
            "SpellMana",
            "Luck",
            "Prayer",
            "Perception",
            "ImmuneImmunity",
            "HitPoint",
            "MagicPoint",
            "ExperiencePoint",
            "Mighty",
            "Intimidate",
            "Infuse",
            "Infiltrate",
            "Infest",
            "Reincarnate",
            "Impending",
            "Impale",
            "Fortitude",
            "Feint",
            "Plague",
            "Feign",
            "Petrify",
            "Pierce",
            "Detection",
            "AttackPower",
            "Combat",
            "OutCombat",
            "InCombat",
            "Damage",
            "Cauterize",
            "Conflagration",
            "Detonation",
            "Incinerate",
            "Combust",
            "DamagePerSec",
            "Armor",
            "Smite",
            "Exalt",
            "Evocation",
            "DodgeEvade",
            "Block",
            "Parry",
            "Accuracy",
            "speed",
            "Defense",
            "Kick",
            "afflictaffliction",
            "CurseOfAgony",
            "Precision",
            "Throwing",
            "Frenzy",
            "Concussion",
            "ConsussiveShot",
            "AdrenalineRush",
            "Subtlety",
            "MasterofDeception",
            "Camouflage",
            "Elusiveness",
            "Evasion",
            "Vanish",
            "Blind",
            "Opportunity",
            "Backstab",
            "Garrorte",
            "Alchemy",
            "Ambush",
            "AmlifyDamage",
            "Arcane",
            "Banish",
            "Blast",
            "Blizzard",
            "Enchant",
            "Clasp",
            "absorb",
            "Grasp",
            "DrainMana",
            "DrainLife",
            "Miss",
            "Clock",
            "Thick",
            "Durability",
            "Wild",
            "Blessed",
            "Wing",
            "Dim",
            "Diabolical",
            "Devout",
            "DevotionAura",
            "AuraofFanatism",
            "Divine",
            "Dispel",
            "Discipline",
            "Aura",
            "Aim",
            "Charge",
            "Defiance",
            "HolyShield",
            "HolyFreeze",
            "Thorns",
            "Grimoire",
            "Mana",
            "Jump",
            "Shooter",
            "Flail",
            "ColossusBlade",
            "BrutalityBlade",
            "HammerofBestialFury",
            "DualWield",
            "GavelMallet",
            "MaceHammer",
            "Blade",
            "Dragonslayer",
            "Falchion",
            "Brand",
            "Sword",
            "Rapier",
            "Runesword",
            "Shortsword",
            "Broadsword",
            "Stick",
            "Quarterstaff",
            "Pillar",
            "Tail",
            "Axe",
            "Edge",
            "Dragontooth",
            "DrakeTalonCleaver",
            "Cleaver",
            "Francisca",
            "Reaver",
            "Tomahawk",
            "BattleAxe",
            "Chopper",
            "Hatchet",
            "HandAxe",
            "Fist",
            "Weapon",
            "Ballista",
            "StoneThrower",
            "Catapult",
            "Ram",
            "Talons",
            "Fork",
            "Bow",
            "ViolinBow",
            "FiddleBow",
            "Arrow",
            "Godblade",
            "Dragonfang",
            "Thorn",
            "Spike",
            "Longbow",
            "Crossbow",
            "GreatSword",
            "DaggerKnife",
            "Razor",
            "Rod",
            "Splinter",
            "Poker",
            "Kris",
            "Shiv",
            "Poniard",
            "Knife",
            "Spear",
            "Pike",
            "Lance",
            "Halberd",
            "MorningStar",
            "Hammer",
            "Staff",
            "Wand",
            "MaceSceptre",
            "Bardiche",
            "Scythe",
            "Pole",
            "BerserkerAxe",
            "Gun",
            "Dart",
            "Phylactert",
            "Crystal",
            "Ball",
            "Sphere",
            "Globe",
            "Orb",
            "Stone",
            "Scarab",
            "ShardFragment",
            "Zither",
            "Harpanola",
            "Lyre",
            "Didgeridoo",
            "Psaltery",
            "Alphorn",
            "Harp",
            "Necklace",
            "Pendant",
            "Bauble",
            "Talisman",
            "Charm",
            "Chain",
            "Collar",
            "Relic",
            "BarbarousBlade",
            "BarbedChoker",
            "ChromaticallyTemperedSword",
            "ChromaticCloak",
            "ChromaticBoots",
            "Fang",
            "DrakeFangTalisman",
            "FangoftheFaceless",
            "HandgunPistol",
            "Rifle",
            "AssaultRifle",
            "MachineGunPillbox",
            "SubMachineGun",
            "SniperRifle",
            "FlameThrower",
            "Ion",
            "Plasma",
            "Laser",
            "Grenade",
            "Bomb",
            "Flare",
            "Launcher",
            "Rocket",
            "MinigunVulcano",
            "Shotgun",
            "Cannon",
            "Howitzer",
            "FlashGrenade",
            "AP",
            "HE",
            "AAGuns",
            "Gauss",
            "Battery",
            "MedKit",
            "Ammo",
            "Clip",
            "Shell",
            "FlashLight",
            "Nail",
            "Radar",
            "Loof",
            "Helmet",
            "Halo",
            "Crest",
            "Greathelm",
            "Circlet",
            "Horns",
            "Tiara",
            "Sickle",
            "Uniforms",
            "Satchel",
            "Backpack",
            "Cinch",
            "Strap",
            "Belt",
            "Sinew",
            "Girdle",
            "Sash",
            "Cord",
            "Waistguard",
            "Kneepads",
            "Gloves",
            "Pants",
            "Vestments",
            "Scale",
            "Cover",
            "Shawl",
            "Veil",
            "Shroud",
            "Drape",
            "Cape",
            "Cloak",
            "ChainMail",
            "Link",
            "Band",
            "Signet",
            "Circle",
            "Seal",
            "Bracer",
            "Plate",
            "Shield",
            "SmallShield",
            "LargeShield",
            "Buckler",
            "TowerShield",
            "Aegis",
            "Bulwark",
            "Defender",
            "Disk",
            "Targe",
            "Protector",
            "Guard",
            "Amulet",
            "Greaves",
            "Sandals",
            "Footwraps",
            "Striders",
            "Sabatons",
            "Slippers",
            "FootwearBoots",
            "Geta",
            "Shoes",
            "ChineseHat",
            "Loop",
            "Bracelet",
            "Ring",
            "Granary",
            "Tent",
            "Avenger",
            "BreastplateofAnnihilation",
            "GauntletsofAnnihilation",
            "CloakofClarity",
            "AncientCorrodedLeggings",
            "AbyssalCrest",
            "OrbofDeception",
            "DeviateGrowthCap",
            "CloakoftheDevoured",
            "RingoftheDevoured",
            "GuiseoftheDevourer",
            "EysifDiminution",
            "EmpoweredLeggings",
            "ChokerofEnlightenment",
            "Epaulet",
            "RainbowFacet",
            "FangoftheMystics",
            "Horn",
            "Bugle",
            "Dragonhorn",
            "Star",
            "Spade",
            "Banner",
            "Flag",
            "Medallion",
            "Badge",
            "Totem",
            "Symbol",
            "Writ",
            "Hide",
            "Tablet",
            "Forge",
            "Flint",
            "Ship",
            "Flame",
            "Fire",
            "Antidote",
            "Arena",
            "Armory",
            "Cloister",
            "Auction",
            "Bandage",
            "Mill",
            "Cache",
            "CacheoftheFireLord",
            "Caldron",
            "Catalyst",
            "LinenCloth",
            "SeaifCinders",
            "ConjuredCrytalWater",
            "ConjuredSweetRoll",
            "Cyclone",
            "Deed",
            "Defile",
            "Delicate",
            "Morale",
            "Demoralize",
            "DemoralizingShout",
            "Manual",
            "Codex",
            "Tome",
            "Scroll",
            "Income",
            "GoldCoin",
            "DireWolf",
            "DeviateHides",
            "DeviateFish",
            "Turtle",
            "Eagle",
            "Crab",
            "Skull",
            "Horse",
            "Spider",
            "SpiderWb",
            "Sheep",
            "Scorpion",
            "Crow",
            "Ladybug",
            "Beetle",
            "Chipmunk",
            "Lizard",
            "Bunny",
            "Caterpillar",
            "Cockroach",
            "ScallopedShell",
            "Fox",
            "Starfish",
            "SandDollar",
            "Camel",
            "Dragonfly",
            "Lobster",
            "Seagull",
            "Giraffe",
            "Rooster",
            "Tarantula",
            "Dinosaur",
            "Dragon",
            "Pack",
            "Dummy",
            "Devourer",
            "Centurion",
            "Centaur",
            "Barbarian",
            "Augur",
            "General",
            "Army",
            "Shaman",
            "TrollBerserker",
            "TrollHeadhunter",
            "Grunt",
            "Lumberjack",
            "SteamTank",
            "MortarTeam",
            "Gyrocopter",
            "SpellBreaker",
            "Peon",
            "Sorceress",
            "Blademaster",
            "Knight",
            "Rifleman",
            "FarSeer",
            "Civilian",
            "Milltia",
            "TaurenChieftain",
            "TrollShadowHunter",
            "EifNight",
            "Wisp",
            "Archer",
            "Huntress",
            "GlaiveThrower",
            "Dryad",
            "DruidoftheClaw",
            "MountainGiant",
            "Hippogryph",
            "DruidoftheTalon",
            "FaerieDragon",
            "Chimaera",
            "DemonHunter",
            "KeeperoftheGrover",
            "Priestessofthemoon",
            "Warden",
            "Acolyte",
            "Ghoul",
            "CryptFiend",
            "Gargoyle",
            "Necromancer",
            "Banshee",
            "MeatWagon",
            "Abomination",
            "Destroyer",
            "Shade",
            "FrostWyrm",
            "DreadLord",
            "Lich",
            "CryptLord",
            "NagaSeaWitch",
            "DarkRanger",
            "PandarenBrewmaster",
            "PitLord",
            "Beastmaster",
            "GoblinTinker",
            "GoblinAlchemist",
            "FireLord",
            "MountainKing",
            "Archmage",
            "BloodMage",
            "GragonhawkRider",
            "GryphonRider",
            "Gunslinger",
            "Bandit",
            "Convoy",
            "Alliance",
            "Monarch",
            "Human",
            "Dwarf",
            "NightEif",
            "Gnome",
            "Draenei",
            "Horde",
            "Orc",
            "Troll",
            "Tauren",
            "UndeadForsaken",
            "BloodEif",
            "Murlocs",
            "Ogres",
            "Nagas",
            "Warrior",
            "Priest",
            "Rogue",
            "Hunter",
            "Mage",
            "Warlock",
            "Druid",
            "Paladin",
            "DeathKnight",
            "Apprentice",
            "Panther",
            "SavoryDeviateDelight",
            "Pork",
            "Bacon",
            "Tomato",
            "Beer",
            "GreemBean",
            "ChiliPepper",
            "Banana",
            "Spinach",
            "Honey",
            "Potato",
            "Pear",
            "Iron",
            "Anvil",
            "Copper",
            "Stannum",
            "Gold",
            "Silver",
            "Ore",
            "Gem",
            "Ruby",
            "Diaomond",
            "Amazonium",
            "CoarseStone",
            "Lumber",
            "Crude",
            "Duration",
            "Elite",
            "Duel",
            "VampiresEmbrace",
            "Emissary",
            "Encounter",
            "Engulf",
            "Enhance",
            "Lighten",
            "Enrage",
            "Entangle",
            "Epic",
            "Etch",
            "Glacial",
            "Heal",
            "Hoof",
            "Imbue",
            "ImbuedVial",
            "Mend",
            "Martyr",
            "RolePlayingGame",
            "RealtimeStrategyGame",
            "TurnbasedStrategyGame",
            "StoryLine",
            "Character",
            "game",
            "play",
            "player",
            "save",
            "load",
            "continue",
            "exitquit",
            "back",
            "apply",
            "sound",
            "volume",
            "video",
            "audio",
            "trialdemo",
            "register",
            "purperchase",
            "sell",
            "crack",
            "patch",
            "tutorial",
            "skip",
            "single",
            "multiply",
            "press",
            "difficulty",
            "easy",
            "normal",
            "medium",
            "harddifficult",
            "insane",
            "crazyinsane",
            "nightmare",
            "expert",
            "profile",
            "opponent",
            "choose",
            "magic",
            "north",
            "south",
            "west",
            "east",
            "creature",
            "monsterAlien",
            "quickhaste",
            "slow",
            "enemy",
            "defeat",
            "mission",
            "stage",
            "complete",
            "fail",
            "lose",
            "cost",
            "power",
            "target",
            "send",
            "receive",
            "Beginner",
            "Intermediate",
            "Advanced",
            "skill",
            "quest",
            "danger",
            "safety",
            "abort",
            "resume",
            "LevelUp",
            "legend",
            "original",
            "AncientScroll",
            "Chanllenge",
            "Adventure",
            "StageFailed",
            "Hire",
            "TorialTraning",
            "Pardon",
            "unfair",
            "Rabot",
            "addblood",
            "Resolution",
            "DisplayMode",         
            "Brightness",
            "GraphicQuality",
            "Bloom",
            "Glow",
            "DepthofField",
            "AntiAliasing",
            "Blur",
            "PostProcessing",
            "Flares",
            "MotionBlur",
            "Decals",
            "Exposure",
            "ShaderQuality",
            "ShadowQuality",
            "ToggleWalkRun",
            "Sprint",
            "Crouch",
            "Inventory",
            "Leggings",
            "Telescope",
            "Binoculars",
            "Mask",
            "Cap",            
            "Diadem",
            "Crowns",
        };

    /// <summary>
    /// Despite the name, this uses the platform's default encoding, not ASCII, so characters
    /// outside ASCII become whatever bytes that encoding gives.
    /// </summary>
    public static byte[] str2ASCII(string str)
    {
        return Encoding.Default.GetBytes(str);
    }

    /// <summary>
    /// Each byte above 127 decodes to '?' under Encoding.ASCII; the getters below feed their byte
    /// arrays through here.
    /// </summary>
    public static string Ascii2Str(byte[] buf)
    {
        return Encoding.ASCII.GetString(buf);
    }

    /// <summary>
    /// Decodes keyBytes once and then serves the cached string, so the key is the same for every
    /// encode, decode and hash in the process.
    /// </summary>
    public static string GetKeyStr
    {
        get
        {
            if (keyStr.Equals(string.Empty))
            {
                keyStr = Ascii2Str(keyBytes);
            }
            return keyStr;
        }
    }

    public static string GetBaseSettingJson
    {
        get
        {
            if (baseSettingJson.Equals(string.Empty))
            {
                baseSettingJson = Ascii2Str(jsBsetting);
            }
            return baseSettingJson;
        }
    }

    public static string GetVersionJson
    {
        get
        {
            if (versionJson.Equals(string.Empty))
            {
                versionJson = Ascii2Str(jsvs);
            }
            return versionJson;
        }
    }

    public static string GetFirstSetupTag
    {
        get
        {
            if (firstSetupTag.Equals(string.Empty))
            {
                firstSetupTag = Ascii2Str(firstSetupT);
            }
            return firstSetupTag;
        }
    }

    public static string GetSubpackJson
    {
        get
        {
            if (subpackJson.Equals(string.Empty))
            {
                subpackJson = Ascii2Str(subpackJs);
            }
            return subpackJson;
        }
    }

    public static string GetResourcesAssets
    {
        get
        {
            if (resourcesAssets.Equals(string.Empty))
            {
                resourcesAssets = Ascii2Str(resourceAt);
            }
            return resourcesAssets;
        }
    }

    /// <summary>
    /// Picks the files whose leading header is stripped by Compress and restored by DeCompress; the
    /// same test runs on both sides, so their results match for the same name.
    /// </summary>
    public static bool IsNeedDealHead(string name)
    {
        // With an empty unityHeadBytes, no name qualifies and every file passes through unchanged
        // in both directions.
        if (unityHeadBytes.Length > 0)
        {
            // Matches on the bare file name: the three suffixes, or a name that is exactly one of
            // the three platform words. EndsWith is case-sensitive here, so ".ASSET" does not
            // match.
            if (name.EndsWith(".single") || name.EndsWith(".folder") || name.EndsWith(".asset") || name.Equals("pc") || name.Equals("ios") || name.Equals("android"))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 将source文件列表封装压缩成多个压缩包
    /// </summary>
    /// <param name="sourceFileList">原始文件列表</param>
    /// <param name="saveFullPath">保存路径</param>
    /// <param name="zip_file_size">压缩包大小</param>
    public static void Compress(string root_path, string[] sourceFileList, string saveFullPath, long zip_file_size, StringBuilder sb)
    {
        // Created lazily for each pack and set back to null after that pack is written, so the
        // next loop pass starts a fresh stream.
        MemoryStream packMemoryStream = null;
        // Passed to GetNewFilePath, which only uses it as the name once wordList is empty.
        uint packIndex = 0;
        // Counts every entry of sourceFileList, including paths that are not files, so the last
        // pack is still written when the final path is missing.
        uint totalForCompressIndex = 0;
        // One generator shared by all name choices in this call.
        Random rd = new Random();

        string toPackName;
        // Entries of the current pack only, keyed by bare file name; cleared after each pack is
        // written.
        Dictionary<string, ResItem> packRecord = new Dictionary<string, ResItem>();

        // Byte offset within the current pack; zero marks a fresh pack that still needs its
        // header.
        int currStreamSize = 0;
        for (int i = 0; i < sourceFileList.Length; ++i)
        {
            // Backslashes become forward slashes so LastIndexOf('/') below finds the file name in
            // Windows-style paths too.
            string rpath = sourceFileList[i].Replace(@"\", @"/");
            if (packMemoryStream == null)
                packMemoryStream = new MemoryStream();

            // Only the first write into a pack puts the header down, so offsets recorded later all
            // count the header's 31 bytes.
            if (currStreamSize == 0)
            {
                if (simulationHeadBytes.Length > 0)
                {
                    byte[] bytes = simulationHeadBytes;
                    packMemoryStream.Write(bytes, 0, bytes.Length);
                    currStreamSize += bytes.Length;
                }
            }
			
            // A path that is not an existing file writes nothing, but still advances
            // totalForCompressIndex and the size check below.
            if (File.Exists(rpath))
            {
                var item = new ResItem();

                //写文件名
                var fileName = rpath.Substring(rpath.LastIndexOf('/') + 1);
                item.fileName = fileName;

                // The key is appended before encoding; DeCompress decodes and then cuts off
                // GetKeyStr.Length characters to get the name back.
                var fileNameCode = fileName + GetKeyStr;
                // The encoded string is turned to UTF-8 bytes, and the prefix holds that byte
                // count, not the character count.
                var fileNameCodeAfter = Game.Logic.CSPreLoadConfig.DeCode(Encoding.UTF8.GetBytes(fileNameCode), GetKeyStr);
                var fileNameBytes = Encoding.UTF8.GetBytes(fileNameCodeAfter);
                var fileNameLenBytes = BitConverter.GetBytes(fileNameBytes.Length);

                // Writes only the first nameLen bytes of the 4-byte length, in the machine's byte
                // order, matching how DeCompress reads it.
                packMemoryStream.Write(fileNameLenBytes, 0, nameLen);
                currStreamSize += nameLen;
                // Example: with the 31-byte header and a 10-byte encoded name, the prefix takes
                // offsets 31 to 34, so the name runs from 35 to 45.
                item.startIndexOfFileName = currStreamSize;

                packMemoryStream.Write(fileNameBytes, 0, fileNameBytes.Length);
                currStreamSize += fileNameBytes.Length;

                item.endIndexOfFileName = currStreamSize;

                //写文件内容
                byte[] fileContentBytes = null;
                // For these files the first unityHeadBytes.Length (25) bytes are dropped without
                // being compared, and DeCompress later puts unityHeadBytes back in their place. A
                // file only comes back byte-for-byte if it began with exactly those bytes.
                if (IsNeedDealHead(fileName))
                {
                    byte[] beforeHead = File.ReadAllBytes(rpath);
                    // A file shorter than 25 bytes gives a negative array length here, and that
                    // throws.
                    fileContentBytes = new byte[beforeHead.Length - unityHeadBytes.Length];
                    
                    Array.Copy(beforeHead, unityHeadBytes.Length, fileContentBytes, 0, beforeHead.Length - unityHeadBytes.Length);
                }
                else
                {
                    fileContentBytes = File.ReadAllBytes(rpath);
                }
                

                var fileContentLenBytes = BitConverter.GetBytes(fileContentBytes.Length);

                packMemoryStream.Write(fileContentLenBytes, 0, nameLen);
                currStreamSize += nameLen;
                // Continuing the example above, a 100-byte content starts after its own 4-byte
                // prefix at offset 49 and ends at 149; these offsets count from the start of the
                // pack file.
                item.startIndexOfFileContext = currStreamSize;

                packMemoryStream.Write(fileContentBytes, 0, fileContentBytes.Length);
                currStreamSize += fileContentBytes.Length;

                item.endIndexOfFileContext = currStreamSize;

                // A second file with the same bare name in one pack replaces the first record,
                // though both files' bytes stay in the stream.
                packRecord[fileName] = item;
            }
        

            ++totalForCompressIndex;

            // The limit is checked only after a whole file is written, so a pack can go over
            // zip_file_size by up to one file. Example: with a limit of 1000 and 900 bytes
            // written, a 500-byte file is still added, and the pack of over 1400 bytes is then
            // written.
            if (packMemoryStream.Length >= zip_file_size || totalForCompressIndex == (ulong)sourceFileList.Length)
            {			
                packMemoryStream.Flush();
                packMemoryStream.Position = 0;				
                // Draws the pack name from wordList, so wordList must have words left for names to
                // be made of words.
                toPackName = GetNewFilePath(packIndex, rd, rpath);
				// saveFullPath is joined as plain text, so it needs a trailing separator for the
				// pack to land inside that folder.
				using (var fs = File.Create(saveFullPath + toPackName))
                {
                    packMemoryStream.Position = 0;
                    packMemoryStream.WriteTo(fs);
                }
                packMemoryStream.Close();
                packMemoryStream = null;
                
                // Appends one member per file: the MD5 of name plus key, mapped to the pack name
                // and the content start and end offsets, with hashed field names and every value
                // in quotes. No braces surround the list and each member ends in a comma, so sb
                // grows into a comma-ended list across all packs.
                foreach (var fileName in packRecord.Keys)
                {
                    var item = packRecord[fileName];               
                    sb.Append(string.Format("\"{0}\":{{\"{1}\":\"{2}\",\"{3}\":\"{4}\",\"{5}\":\"{6}\"}},",
                        GetMd5String(fileName + GetKeyStr),
                        GetMd5String("abName" + GetKeyStr),
                        toPackName,
                        GetMd5String("startIndexContext" + GetKeyStr),
                        item.startIndexOfFileContext,
                        GetMd5String("endIndexContext" + GetKeyStr),
                        item.endIndexOfFileContext));
                }

                // Resets the offset to zero so the next file opens a new pack with a fresh header.
                packIndex++;
                currStreamSize = 0;                             
                packRecord.Clear();               
            }
        }
    }

    /// <summary>
    /// Builds a bundle file name from one, two or three words taken from wordList, with optional
    /// random letters or a fake extension. Each word used is removed from the list. Once the list
    /// is empty, the name is just the index.
    /// </summary>
    static private string GetNewFilePath(uint index, Random rd, string sourceFileName)
    {
        string res = string.Empty;
        if (wordList.Count > 0)
        {
            var extensionList = new List<string>()
            {
                ".ab",
                ".cg",
                ".gp",
                ".im",
                ".ch",
                ".si",
                ".an",
            };
            // Next(1, 10) returns 1 to 9, so a one-word name has a 1 in 9 chance, two words 2 in 9
            // (values 2 and 3), and three words 6 in 9. With only one or two words left, the
            // range stops at the names that they can make.
            var randomNum = rd.Next(1, wordList.Count == 1 ? 2 : wordList.Count == 2 ? 4 : 10);
            // One word: 2 or 3 random letters come first. Example: letters "qX", word "Hint" and
            // ".cg" give "QXHint.cg" on one coin flip, or "QX-Hint.cg" on the other.
            if (randomNum == 1)
            {
                int wordIdx = rd.Next(0, wordList.Count);
                var firstWord = wordList[wordIdx];

                wordList.Remove(firstWord);

                int len = rd.Next(2, 4);

                var str1 = GetRandomString(len, false, true, true, false, string.Empty);

                if (rd.Next(0, 2) == 0)
                {
                    res += str1.Substring(0, 1).ToUpper() + str1.Substring(1) + firstWord + extensionList[rd.Next(0, extensionList.Count)];
                }
                else
                {
                    res += str1.ToUpper() + "-" + firstWord + extensionList[rd.Next(0, extensionList.Count)];
                }
            }
            else if (randomNum < 4)
            {
                // Reaching here needs at least two words; the range above only allows values 2 or
                // 3 when two or more words are left.
                int wordIdx = rd.Next(0, wordList.Count);
                var firstWord = wordList[wordIdx];
                wordList.Remove(firstWord);

                wordIdx = rd.Next(0, wordList.Count);
                var secondWord = wordList[wordIdx];
                wordList.Remove(secondWord);
                // Four equal styles: joined, underscore-joined, joined plus two random digits, or
                // underscore-joined plus an extension.
                var randomType = rd.Next(0, 4);
                if (randomType == 0)
                {
                    res += firstWord + secondWord;
                }
                else if (randomType == 1)
                {
                    res += firstWord + "_" + secondWord;
                }
                else if (randomType == 2)
                {
                    res += firstWord + secondWord + GetRandomString(2, true, false, false, false, string.Empty);
                }
                else
                {
                    res += firstWord + "_" + secondWord + extensionList[rd.Next(0, extensionList.Count)];
                }
            }
            else
            {
                // Reached only when the range went up to 9, which needs at least three words left,
                // so all three Next calls have a word to pick.
                int wordIdx = rd.Next(0, wordList.Count);
                var firstWord = wordList[wordIdx];

                wordList.Remove(firstWord);

                wordIdx = rd.Next(0, wordList.Count);
                var secondWord = wordList[wordIdx];

                wordList.Remove(secondWord);

                wordIdx = rd.Next(0, wordList.Count);
                var thirdWord = wordList[wordIdx];

                wordList.Remove(thirdWord);

                // Same four styles as the two-word case, except the digit suffix here is three
                // digits and the extension goes on the joined form.
                var randomType = rd.Next(0, 4);
                if (randomType == 0)
                {
                    res += firstWord + secondWord + thirdWord;
                }
                else if (randomType == 1)
                {
                    res += firstWord + "_" + secondWord + "_" + thirdWord;
                }
                else if (randomType == 2)
                {
                    res += firstWord + secondWord + thirdWord + extensionList[rd.Next(0, extensionList.Count)];
                }
                else
                {
                    res += firstWord + "_" + secondWord + "_" + thirdWord + GetRandomString(3, true, false, false, false, string.Empty);
                }
            }
        }
        else
        {
            UnityEngine.Debug.LogError("-----------worldlist is empty");
            // With no words left, the pack is named by its index as a plain number.
            res += index;
        }
        
        return res;
    }

    public static string GetRandomString(int length, bool useNum, bool useLow, bool useUpp, bool useSpe, string custom)
    {
        // Seeds a fresh Random from 4 cryptographic random bytes, so calls made close together do
        // not repeat the same sequence the way time-seeded generators can.
        byte[] b = new byte[4];
        new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(b);
        System.Random r = new System.Random(BitConverter.ToInt32(b, 0));
        // The alphabet is custom followed by each enabled set, and each character is picked
        // uniformly by position, so a character repeated in custom is more likely. For length 0
        // the result is null, not an empty string.
        string s = null, str = custom;
        if (useNum == true) { str += "0123456789"; }
        if (useLow == true) { str += "abcdefghijklmnopqrstuvwxyz"; }
        if (useUpp == true) { str += "ABCDEFGHIJKLMNOPQRSTUVWXYZ"; }
        if (useSpe == true) { str += "!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~"; }
        // If the alphabet is empty and length is above zero, Next(0, 0) returns 0 and Substring(0,
        // 1) throws on the empty string.
        for (int i = 0; i < length; i++)
        {
            // Next's upper bound is exclusive, so the index ranges from 0 to str.Length - 1.
            s += str.Substring(r.Next(0, str.Length), 1);
        }
        return s;
    }

    /// <summary>
    /// Returns the 16-byte MD5 of the string's default-encoding bytes as 32 lowercase hex
    /// characters; Compress uses it for every key in the index text.
    /// </summary>
    public static string GetMd5String(string str)
    {
        if (resMd5 == null)
            resMd5 = MD5.Create();
        byte[] bs = resMd5.ComputeHash(Encoding.Default.GetBytes(str));
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < bs.Length; i++)
        {
            sb.Append(bs[i].ToString("x2"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Wraps the bytes in a stream that is disposed after DeCompress returns; callback runs once,
    /// after every entry has been written.
    /// </summary>
    public static void DeCompressFromByte(string targetPath, byte[] content, System.Action callback=null)
    {
        using (var ms = new MemoryStream(content))
        {
            DeCompress(targetPath, ms, callback);
        }
    }

    /// <summary>
    /// Copies the file in 4 KB chunks into memory and unpacks it from there; if zipPath does not
    /// exist, nothing happens. No callback is passed on.
    /// </summary>
    public static void DeCompressFromFile(string zipPath, string targetPath)
    {
        bool exist = File.Exists(zipPath);
        if (exist)
        {
            using (var fs = File.Open(zipPath, FileMode.Open))
            {
                using (var ms = new MemoryStream())
                {
                    byte[] bt = new byte[1024 * 4];
                    int readLength = -1;
                    while ((readLength = fs.Read(bt, 0, bt.Length)) != 0)
                    {
                        ms.Write(bt, 0, readLength);
                    }
                    DeCompress(targetPath, ms);
                }
            }
        }
    }

    /// <summary>
    /// Walks entries until the stream position reaches its end exactly, so the stream must hold
    /// only the header and whole entries written by Compress.
    /// </summary>
    public static void DeCompress(string targetPath, MemoryStream ms, System.Action callback=null)
    {
        // One 4-byte buffer is reused for both length prefixes of every entry.
        byte[] lenBytes = new byte[nameLen];
        ms.Position = 0;
        // Ensures the header is read past once, before the first entry, and never again.
        bool needRead = true;
        // The trailing separator means a sibling folder that shares the prefix, such as "out2"
        // next to "out", fails the StartsWith check below.
        string baseFullPath = Path.GetFullPath(targetPath + "/");
        while (ms.Position != ms.Length)
        {
            if (needRead)
            {
                if (simulationHeadBytes.Length > 0)
                {
                    needRead = false;
                    byte[] headBytes = new byte[simulationHeadBytes.Length];
                    ms.Read(headBytes, 0, headBytes.Length);
                }
            }
            //读取文件名字长度
            ms.Read(lenBytes, 0, lenBytes.Length);
            int fileNameLen = BitConverter.ToInt32(lenBytes, 0);
            byte[] fileNameContext = new byte[fileNameLen];
            ms.Read(fileNameContext, 0, fileNameContext.Length);

            var decodedName = Game.Logic.CSPreLoadConfig.DeCode(fileNameContext, GetKeyStr);

            // Removes the key that Compress appended before encoding, leaving the original name.
            var fileName = decodedName.Substring(0, decodedName.Length - GetKeyStr.Length);
            var outPath = targetPath + "/" + fileName;
            // Rejects rooted names and names that resolve outside targetPath, such as ones
            // containing "..". The check is ordinal and case-sensitive, and files from earlier
            // entries stay on disk when it throws.
            if (Path.IsPathRooted(fileName) || !Path.GetFullPath(outPath).StartsWith(baseFullPath, StringComparison.Ordinal))
                throw new IOException("Invalid entry name in package: " + fileName);
            // An existing file at the target path is removed and replaced by the unpacked content.
            if (File.Exists(outPath))//先删除原来的
                File.Delete(outPath);
			
			var folder = Path.GetDirectoryName(outPath);
			if(Directory.Exists(folder) == false)
				Directory.CreateDirectory(folder);

            ms.Read(lenBytes, 0, lenBytes.Length);
            //读取文件Context 长度
            int fileContextLen = BitConverter.ToInt32(lenBytes, 0);
            //读取文件Context
            byte[] fileContext = new byte[fileContextLen];
            ms.Read(fileContext, 0, fileContextLen);

            int tempLen = fileContextLen;
            // Mirrors Compress: for these names the 25 stripped bytes are restored as
            // unityHeadBytes. Example: 100 bytes of content for an ".asset" name give a 125-byte
            // file that begins with unityHeadBytes.
            if (IsNeedDealHead(fileName))
            {
                tempLen += unityHeadBytes.Length;
            }

            byte[] resByte = new byte[tempLen];
            if (IsNeedDealHead(fileName))
            {
                Array.Copy(unityHeadBytes, 0, resByte, 0, unityHeadBytes.Length);
                Array.Copy(fileContext, 0, resByte, unityHeadBytes.Length, fileContext.Length);
            }
            else
            {
                Array.Copy(fileContext, 0, resByte, 0, fileContext.Length);
            }
            // For names ending in ".map", Game.Logic.Utils.Decompress is applied to the rebuilt
            // bytes, and its result is what gets written.
            if (outPath.EndsWith(".map"))
            {
                resByte = Game.Logic.Utils.Decompress(resByte);
            }
            using (var fs = File.Create(outPath))
            {
                fs.Write(resByte, 0, resByte.Length);
            }
        }
        if (callback != null)
            callback();
    }

    /// <summary>
    /// Offsets of one file inside the current pack stream, counted from the pack start including
    /// the header. Only the two content offsets go into the index text.
    /// </summary>
    class ResItem
    {
        public string fileName;
        /// <summary>
        /// 文件路径起始位置
        /// </summary>
        public int startIndexOfFileName;
        /// <summary>
        /// 文件路径末尾位置
        /// </summary>
        public int endIndexOfFileName;
        /// <summary>
        /// 文件资源起始位置
        /// </summary>
        public int startIndexOfFileContext;
        /// <summary>
        /// 文件资源末尾位置
        /// </summary>
        public int endIndexOfFileContext;
    }
}
