/*
 * Supplies localized hints at random and slogans in a rotating order that persists between
 * sessions. Both lists are built lazily on first access from fixed localization keys. Hint and
 * Slogen localize their key each time Name is read, so the text follows the current language. The
 * slogan position is kept in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

public class HintSystem
{
    static List<Hint> _hints = null;
    public static List<Hint> Hints
    {
        get
        {
            if (_hints == null)
            {
                _hints = new List<Hint>();
                _hints.Add(new Hint("HINT_1"));
                _hints.Add(new Hint("HINT_2"));
                _hints.Add(new Hint("HINT_3"));
                _hints.Add(new Hint("HINT_4"));
                _hints.Add(new Hint("HINT_5"));
                _hints.Add(new Hint("HINT_6"));
                _hints.Add(new Hint("HINT_7"));
                _hints.Add(new Hint("HINT_8"));
                _hints.Add(new Hint("HINT_9"));
                _hints.Add(new Hint("HINT_10"));
            }
            return _hints;
        }
    }

    public static string GetRandomHint()
    {
        // The int overload excludes the maximum, so this picks an index from 0 to 9 across the ten
        // hints.
        var rand = UnityEngine.Random.Range(0, Hints.Count);
        return Hints[rand].Name;
    }

    static List<Slogen> _slogens;
    public static List<Slogen> Slogens
    {
        get
        {
            if (_slogens == null)
            {
                _slogens = new List<Slogen>();
                _slogens.Add(new Slogen("SLOGEN_1"));
                _slogens.Add(new Slogen("SLOGEN_2"));
                _slogens.Add(new Slogen("SLOGEN_3"));
                _slogens.Add(new Slogen("SLOGEN_4"));
                _slogens.Add(new Slogen("SLOGEN_5"));
                _slogens.Add(new Slogen("SLOGEN_6"));
                _slogens.Add(new Slogen("SLOGEN_7"));
                _slogens.Add(new Slogen("SLOGEN_8"));
                _slogens.Add(new Slogen("SLOGEN_9"));
            }
            return _slogens;
        }
    }

    public static string GetNextSlogen()
    {
        // Wraps a stored index that has run past the end, including one saved while the list was
        // longer.
        if (SlogenIndex >= Slogens.Count)
        {
            SlogenIndex =  0;
        }

        // Post-increment reads the stored index and then writes it back plus one. A stored 8
        // returns the ninth slogan and saves 9. The next call resets to 0, returns the first
        // slogan and saves 1.
        return Slogens[SlogenIndex++].Name;
    }

    public static int SlogenIndex
    {
        get
        {
            // Returns 0 when nothing has been saved yet.
            return PlayerPrefs.GetInt("hr_slogenindex", 0);
        }
        set
        {
            PlayerPrefs.SetInt("hr_slogenindex", value);
        }
    }
}

public class Slogen
{
    string _name;
    public Slogen(string name)
    {
        _name = name;
    }

    public string Name
    {
        get
        {
            return Localization.Localize(_name);
        }
    }
}

public class Hint
{
    string _name;
    public Hint(string name)
    {
        _name = name;
    }

    public string Name
    {
        get
        {
            return Localization.Localize(_name);
        }
    }
}
