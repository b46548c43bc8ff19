// Stand-in for the Character Customization example's CharacterGenerator: builds a character config ("gender|category|element|...") from the element lists it holds, and a character object from it.
using System.Collections.Generic;
using UnityEngine;

public class CharacterGenerator
{
    static readonly string[] defaultCategories = { "eyes", "face", "hair", "pants", "shoes", "top" };
    static readonly List<string> genders = new List<string> { "female", "male" };
    static readonly Dictionary<string, Dictionary<string, List<string>>> elements = new Dictionary<string, Dictionary<string, List<string>>>
    {
        { "female", new Dictionary<string, List<string>> {
            { "eyes", new List<string> { "female_eyes_brown", "female_eyes_green" } },
            { "face", new List<string> { "female_face-1", "female_face-2" } },
            { "hair", new List<string> { "female_hair-1_brown", "female_hair-1_red", "female_hair-2_cyan" } },
            { "pants", new List<string> { "female_pants-1_dark", "female_pants-1_green", "female_pants-2_black", "female_pants-2_orange" } },
            { "shoes", new List<string> { "female_shoes-1_blue", "female_shoes-1_yellow", "female_shoes-2_blue", "female_shoes-2_yellow" } },
            { "top", new List<string> { "female_top-1_blue", "female_top-1_pink", "female_top-2_green", "female_top-2_orange" } } } },
        { "male", new Dictionary<string, List<string>> {
            { "eyes", new List<string> { "male_eyes_blue", "male_eyes_brown", "male_eyes_green" } },
            { "face", new List<string> { "male_face-1", "male_face-2" } },
            { "hair", new List<string> { "male_hair-1_blond", "male_hair-1_orange", "male_hair-2_blond" } },
            { "pants", new List<string> { "male_pants-1_blue", "male_pants-1_green", "male_pants-2_blue", "male_pants-2_purple" } },
            { "shoes", new List<string> { "male_shoes-1_black", "male_shoes-2_red" } },
            { "top", new List<string> { "male_top-1_blue", "male_top-1_pink", "male_top-2_gray", "male_top-2_orange" } } } },
    };

    string gender;
    readonly List<string> categories = new List<string>();
    readonly Dictionary<string, Dictionary<string, string>> chosen = new Dictionary<string, Dictionary<string, string>>();
    Transform parent;

    /// <summary>
    /// ReadyToUse is always true in this stub. In the Character Customization example, it stays
    /// false until the asset bundles that hold the character data have downloaded.
    /// </summary>
    public static bool ReadyToUse { get { return true; } }
    /// <summary>
    /// ConfigReady is fixed at true and CurrentConfigProgress at 1 in this stub. The example
    /// reports the download progress of the bundles that the current config needs.
    /// </summary>
    public bool ConfigReady { get { return true; } }
    public float CurrentConfigProgress { get { return 1f; } }

    CharacterGenerator(string gender)
    {
        this.gender = known(gender);
    }

    public static CharacterGenerator CreateWithRandomConfig(string gender)
    {
        CharacterGenerator g = new CharacterGenerator(gender);
        g.categories.AddRange(defaultCategories);
        g.pickAll(true);
        return g;
    }

    public static CharacterGenerator CreateWithConfig(string config)
    {
        string[] parts = (config ?? string.Empty).Split('|');
        CharacterGenerator g = new CharacterGenerator(parts[0].Length > 0 ? parts[0] : "female");
        for (int i = 1; i + 1 < parts.Length; i += 2)
        {
            string cat = parts[i], el = parts[i + 1];
            List<string> list = listOf(g.gender, cat);
            if (!list.Contains(el)) list.Add(el);
            if (!g.categories.Contains(cat)) g.categories.Add(cat);
            g.current()[cat] = el;
        }
        if (g.categories.Count == 0) g.categories.AddRange(defaultCategories);
        g.pickAll(false);
        return g;
    }

    public void assignParent(Transform parent) { this.parent = parent; }

    public void ChangeCharacter(bool next)
    {
        int i = genders.IndexOf(gender);
        gender = genders[(i + (next ? 1 : -1) + genders.Count) % genders.Count];
        pickAll(false);
    }

    public void ChangeElement(string category, bool next)
    {
        List<string> list = listOf(gender, category);
        if (list.Count == 0) return;
        if (!categories.Contains(category)) categories.Add(category);
        string cur;
        current().TryGetValue(category, out cur);
        int i = list.IndexOf(cur);
        current()[category] = list[i < 0 ? 0 : (i + (next ? 1 : -1) + list.Count) % list.Count];
    }

    public string GetConfig()
    {
        string s = gender;
        Dictionary<string, string> cur = current();
        foreach (string cat in categories)
        {
            string el;
            if (cur.TryGetValue(cat, out el)) s += "|" + cat + "|" + el;
        }
        return s;
    }

    public GameObject Generate()
    {
        // The root is a new empty object with Animation and SkinnedMeshRenderer added. In the
        // example, it is an instance of a downloaded character base model.
        GameObject root = new GameObject();
        root.AddComponent<Animation>();
        root.AddComponent<SkinnedMeshRenderer>();
        return Generate(root);
    }

    // Rebuilds the root's parts: one child per category, named after the chosen element.
    public GameObject Generate(GameObject root)
    {
        if (root == null) return Generate();
        root.name = "Character " + gender;
        List<Transform> old = new List<Transform>();
        for (int i = 0; i < root.transform.childCount; i++) old.Add(root.transform.GetChild(i));
        foreach (Transform t in old) { t.parent = null; Object.Destroy(t.gameObject); }
        Dictionary<string, string> cur = current();
        foreach (string cat in categories)
        {
            string el;
            if (!cur.TryGetValue(cat, out el)) continue;
            // Each part is only an empty child named after its element. Unlike the example's
            // generator, no element meshes, materials or bones are loaded and merged into the
            // SkinnedMeshRenderer.
            GameObject part = new GameObject(el);
            part.transform.parent = root.transform;
            part.transform.localPosition = Vector3.zero;
            part.transform.localRotation = Quaternion.identity;
        }
        if (parent != null && root.transform.parent != parent)
        {
            root.transform.parent = parent;
            root.transform.localPosition = Vector3.zero;
            root.transform.localRotation = Quaternion.identity;
        }
        return root;
    }

    Dictionary<string, string> current()
    {
        Dictionary<string, string> d;
        if (!chosen.TryGetValue(gender, out d)) chosen[gender] = d = new Dictionary<string, string>();
        return d;
    }

    // Gives each category without a choice its first (or a random) element.
    void pickAll(bool random)
    {
        Dictionary<string, string> cur = current();
        foreach (string cat in categories)
        {
            List<string> list = listOf(gender, cat);
            if (list.Count == 0 || (cur.ContainsKey(cat) && list.Contains(cur[cat]))) continue;
            cur[cat] = list[random ? Random.Range(0, list.Count) : 0];
        }
    }

    static string known(string g)
    {
        string s = (g ?? "female").ToLowerInvariant();
        if (!genders.Contains(s)) { genders.Add(s); elements[s] = new Dictionary<string, List<string>>(); }
        return s;
    }

    static List<string> listOf(string gender, string category)
    {
        Dictionary<string, List<string>> byCat = elements[gender];
        List<string> list;
        if (!byCat.TryGetValue(category, out list)) byCat[category] = list = new List<string>();
        return list;
    }
}
