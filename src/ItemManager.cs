/*
 * Defines the game's fixed set of food item kinds and temperature levels as static instances, each
 * loading its sprite through Unity's Resources.Load from a path built at construction. Item kinds
 * link to each other: a cooking result (often a burnt kind), an ingredient list for crafted kinds,
 * and a burnt flag. FromString resolves a canonical name or a registered alias to an instance.
 * GetCraftingResult matches an unordered ingredient list against every recipe and falls back to
 * Mush, and CombineInOrder feeds a list through that matching two items at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/**
 * Keeps track of the items that can be spawned in the game.
 */
public class ItemManager
{
    [Serializable]
    public class ItemType
    {
        public static ItemType WATERMELON;
        public static ItemType BURNT_SUSHI;
        public static ItemType BURNT_NIGIRI;
        public static ItemType BURNT_RICE;
        public static ItemType BURNT_SASHIMI;
        public static ItemType SUSHI;
        public static ItemType PIZZA;
        public static ItemType COOKED_SASHIMI;
        public static ItemType RAW_SASHIMI;
        public static ItemType FROZEN_SASHIMI;
        public static ItemType RICE;
        public static ItemType NIGIRI;
        public static ItemType MUSH;
        public static ItemType GELATO;

        public static List<ItemType> ALL;
        public static Dictionary<string, ItemType> itemTypes;   // lookup from the canonical in-game names

        // Legacy alias --> canonical name lookup, so that an item stored under an older
        // name still resolves to a current ItemType.
        private static readonly Dictionary<string, string> legacyNameAliases =
            new Dictionary<string, string>
            {
                {"Apple",  "Sushi"},
                {"Coal",   "Burnt Sashimi"},
                {"Sashimi","Nigiri"},
                {"Fish",   "Raw Sashimi"},
                {"Raw Patty",    "Raw Sashimi"},
                {"Cooked Patty", "Cooked Sashimi"},
                {"Frozen Patty", "Frozen Sashimi"},
            };

        /// <summary>
        /// Creation order matters: cookingResult is readonly and set only here, so each target
        /// (e.g. BURNT_SUSHI) must exist before the kind that cooks into it (SUSHI), or that link
        /// would be stored as null.
        /// </summary>
        static ItemType()
        {
            WATERMELON = new ItemType("Watermelon", Temperature.ROOM, null);
            BURNT_SUSHI = new ItemType("Burnt Sushi", Temperature.HOT, null, null, true);
            BURNT_NIGIRI = new ItemType("Burnt Nigiri", Temperature.HOT, null, null, true);
            BURNT_RICE = new ItemType("Burnt Rice", Temperature.HOT, null, null, true);
            BURNT_SASHIMI = new ItemType("Burnt Sashimi", Temperature.HOT, null, null, true);
            SUSHI = new ItemType("Sushi", Temperature.ROOM, BURNT_SUSHI);
            PIZZA = new ItemType("Pizza", Temperature.HOT, BURNT_SASHIMI);
            COOKED_SASHIMI = new ItemType("Cooked Sashimi", Temperature.HOT, BURNT_SASHIMI);
            RAW_SASHIMI = new ItemType("Raw Sashimi", Temperature.ROOM, COOKED_SASHIMI);
            FROZEN_SASHIMI = new ItemType("Frozen Sashimi", Temperature.COLD, RAW_SASHIMI);
            RICE = new ItemType("Rice", Temperature.ROOM, BURNT_RICE);
            NIGIRI = new ItemType("Nigiri", Temperature.ROOM, BURNT_NIGIRI, new List<ItemType> { RAW_SASHIMI, RICE });
            MUSH = new ItemType("Mush", Temperature.ROOM, null);
            GELATO = new ItemType("Gelato", Temperature.COLD, null);
            // ALL lists the same kinds in the same order as GetAll; itemTypes is filled from it,
            // and Dictionary.Add throws ArgumentException if two kinds share a name.
            ALL = new List<ItemType> { SUSHI, WATERMELON, BURNT_SUSHI, BURNT_NIGIRI, BURNT_RICE, BURNT_SASHIMI, PIZZA, COOKED_SASHIMI, RAW_SASHIMI, FROZEN_SASHIMI, RICE, NIGIRI, MUSH, GELATO };

            // Set after construction because FROZEN_SASHIMI and NIGIRI are created after SUSHI,
            // which is why ingredients is not readonly; the recipe is Frozen Sashimi plus Nigiri
            // gives Sushi.
            SUSHI.ingredients = new List<ItemType> { FROZEN_SASHIMI, NIGIRI };

            itemTypes = new Dictionary<string, ItemType>();
            foreach (ItemType item in ALL)
            {
                itemTypes.Add(item.name, item);
            }
        }

        /// <summary>
        /// Resolves an item-type name to an ItemType, also handling the legacy
        /// names registered as aliases.
        /// </summary>
        public static ItemType FromString(string name)
        {
            ItemType canonical;
            // Canonical names are checked first, so an alias can never hide a real item name; a
            // null name makes Dictionary.TryGetValue throw ArgumentNullException.
            if (itemTypes.TryGetValue(name, out canonical))
            {
                return canonical;
            }

            string canonicalName;
            if (legacyNameAliases.TryGetValue(name, out canonicalName))
            {
                // The alias target must itself be a canonical name or this indexer throws
                // KeyNotFoundException; e.g. "Fish" maps to "Raw Sashimi" and then to RAW_SASHIMI.
                return itemTypes[canonicalName];
            }

            throw new KeyNotFoundException($"ItemType.FromString(): \"{name}\" is not a known item, and no legacy alias is registered for it.");
        }

        private readonly string name;
        private readonly Temperature temperature;
        private readonly ItemType cookingResult;
        private ItemType freezingResult;
        private readonly Sprite sprite;
        private List<ItemType> ingredients;
        private readonly bool isBurnt;

        private ItemType(string name, Temperature temperature, ItemType cookingResult, List<ItemType> ingredients = null, bool isBurnt = false)
        {
            this.name = name;
            this.temperature = temperature;
            this.cookingResult = cookingResult;
            this.freezingResult = null;

            // Generate the path to the sprite and load it
            string spriteLocation = "2D/ItemArt/" + this.name.Replace(" ", "");
            // Spaces are stripped from the name, so "Burnt Sushi" loads "2D/ItemArt/BurntSushi";
            // Resources.Load returns null when no sprite sits at that path.
            this.sprite = Resources.Load<Sprite>(spriteLocation);
            // An empty list, rather than null, marks a kind with no recipe, which
            // GetCraftingResult skips by its Count check.
            this.ingredients = ingredients ?? new List<ItemType>();
            this.isBurnt = isBurnt;
        }

        public string GetName()
        {
            return name;
        }

        public Temperature GetTemperature()
        {
            return temperature;
        }

        public ItemType GetCookingResult()
        {
            return cookingResult;
        }

        public ItemType GetFreezingResult()
        {
            return this.freezingResult;
        }

        public Sprite GetSprite()
        {
            return sprite;
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that edits it changes the recipe for every
        /// later crafting check.
        /// </summary>
        public List<ItemType> GetIngredients()
        {
            return ingredients;
        }

        public bool GetIsBurnt()
        {
            return isBurnt;
        }

        public static ItemType[] GetAll()
        {
            // Builds a fresh array on each call, so callers cannot change the catalogue through
            // it.
            return new[] { SUSHI, WATERMELON, BURNT_SUSHI, BURNT_NIGIRI, BURNT_RICE, BURNT_SASHIMI, PIZZA, COOKED_SASHIMI, RAW_SASHIMI, FROZEN_SASHIMI, RICE, NIGIRI, MUSH, GELATO };
        }

        public static ItemType GetCraftingResult(List<ItemType> ingredients)
        {
            foreach (ItemType item in GetAll())
            {
                // Matching the counts first is what rejects surplus ingredients, since removing
                // the given items from the copy alone cannot detect extras.
                if (item.GetIngredients().Count != 0 && ingredients.Count == item.GetIngredients().Count)
                {
                    List<ItemType> ingredientCopy = new List<ItemType>(item.GetIngredients());
                    foreach (ItemType ingredient in ingredients)
                    {
                        // List.Remove deletes one occurrence, so duplicates must match
                        // one-for-one: {RICE, RICE} against Nigiri's {RAW_SASHIMI, RICE} leaves
                        // RAW_SASHIMI and fails, while {NIGIRI, FROZEN_SASHIMI} empties Sushi's
                        // copy in either order.
                        ingredientCopy.Remove(ingredient);
                    }
                    if (ingredientCopy.Count == 0)
                    {
                        return item;
                    }
                }
            }

            // Reached when no recipe matches, including for an empty ingredient list.
            return MUSH;
        }

        /// <summary>
        /// Folds from the left: [RAW_SASHIMI, RICE, FROZEN_SASHIMI] gives NIGIRI, then NIGIRI with
        /// FROZEN_SASHIMI gives SUSHI; a one-item list returns that item unchanged and an empty
        /// list throws at items[0].
        /// </summary>
        public static ItemType CombineInOrder(List<ItemType> items)
        {
            ItemType result = items[0];
            for (int i = 1; i < items.Count; i++)
            {
                result = GetCraftingResult(new List<ItemType> { result, items[i] });
            }
            return result;
        }
    }

    /// <summary>
    /// Values order the levels Cold 0, Room 1, Hot 2, with NULL at -1 having no icon file.
    /// </summary>
    public class Temperature
    {
        public static readonly Temperature COLD = new Temperature("Cold", 0, "SorterCold");
        public static readonly Temperature ROOM = new Temperature("Room Temperature", 1, "SorterRoom");
        public static readonly Temperature HOT = new Temperature("Hot", 2, "SorterHot");
        public static readonly Temperature NULL = new Temperature("Null", -1, null);

        private readonly string name;
        private readonly int value;
        private readonly string fileName;
        private readonly Sprite sprite;

        private Temperature(string name, int value, string fileName)
        {
            this.name = name;
            this.value = value;
            this.fileName = fileName;
            // A null file name skips loading, so NULL's sprite stays null instead of loading from
            // "2D/IconArt/".
            if (this.fileName != null)
            {
                // Generate the path to the sprite and load it
                string spriteLocation = "2D/IconArt/" + this.fileName;
                this.sprite = Resources.Load<Sprite>(spriteLocation);
            }
            else
            {
                this.sprite = null;
            }
        }

        public string GetName()
        {
            return name;
        }

        public int GetValue()
        {
            return value;
        }

        public string GetFileName()
        {
            return fileName;
        }

        public Sprite GetSprite()
        {
            return sprite;
        }
    }
}
