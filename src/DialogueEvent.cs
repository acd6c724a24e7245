/*
 * Stores one dialogue event, serialized with JsonUtility: the conditions that gate it, its
 * results, its lines and its repeat counts. ConditionsAreMet filters events against the current
 * speakers, progress flags, the repeat counts of other events, held items, privacy and room.
 * IsHigherPriorityThan then ranks the candidates that remain, and GetRepeatLines chooses which
 * line set a replay uses. A "!" anywhere in a flag, event id or item string negates the check, and
 * the Any character type works as a wildcard actor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

[Serializable]
public class DialogueEvent
{   
    [Serializable]
    public class Conditions
    {
        public List<string> actorIds = new List<string>();
        public List<ActorAttribute> actorHeldItems = new List<DialogueEvent.ActorAttribute>();
        public List<ActorAttribute> actorArcProgression = new List<ActorAttribute>();
        public List<string> mainProgression = new List<string>();
        public string locationId;
        public bool privacy = false;
        public List<string> otherEventIds = new List<string>();

        public bool LocationNullOrAny()
        {
            // An empty locationId or "Any" means the event is not tied to a room.
            return string.IsNullOrEmpty(locationId) || locationId == Room.Type.Any.ToString();
        }

        public int HeldItemsCount()
        {
            // Only entries with a non-empty attribute count as item requirements.
            var list = actorHeldItems.FindAll(x => !string.IsNullOrEmpty(x.attribute));
            return list != null ? list.Count : 0;
        }
    }

    [Serializable]
    public class Results
    {
        public List<ActorAttribute> actorGainedItems = new List<ActorAttribute>();
        public List<ActorAttribute> actorLostItems = new List<ActorAttribute>();
        public List<ActorAttribute> actorArcProgressionUnlock = new List<ActorAttribute>();
        public string mainProgressionUnlock;
        public Character.Type switchCharacter = Character.Type.Other;
        public string advanceSidequest;
    }

    [Serializable]
    public class Line
    {
        public string actorId;
        public string line;

        /// <summary>
        /// Starts as an empty set so wildcard checks always have a list to search.
        /// </summary>
        public VariableActorLineSet variableActorLines = new VariableActorLineSet(new List<VariableActorLine>());

        public Line(string actorId, string line)
        {
            this.actorId = actorId;
            this.line = line;
        }

        /// <summary>
        /// A property rather than a field, so JsonUtility does not write or read it.
        /// </summary>
        public bool IsResumeLine { get; set; }
    }

    [Serializable]
    public class LineSet
    {
        public List<Line> lines = new List<Line>();

        public LineSet(List<Line> lines)
        {
            this.lines = lines;
        }
    }

    [Serializable]
    public class VariableActorLine
    {
        public string actorId;
        public string line;
    }

    [Serializable]
    public class VariableActorLineSet
    {
        public List<VariableActorLine> lines = new List<VariableActorLine>();

        public VariableActorLineSet(List<VariableActorLine> lines)
        {
            this.lines = lines;
        }

        /// <summary>
        /// Each new Line gets its own empty variableActorLines rather than a copy of any nested
        /// data.
        /// </summary>
        public LineSet ToLineSet()
        {
            var lineSet = new LineSet(new List<Line>());

            foreach (var varLine in lines)
            {
                lineSet.lines.Add(new Line(varLine.actorId, varLine.line));
            }

            return lineSet;
        }

        public void FromLineSet(LineSet lineset)
        {
            // Clears the existing entries first, so the result mirrors the given set exactly.
            lines.Clear();

            foreach (var l in lineset.lines)
            {
                VariableActorLine varLine = new VariableActorLine();
                varLine.actorId = l.actorId;
                varLine.line = l.line;
                lines.Add(varLine);
            }
        }
    }
    
    [Serializable]
    public class ActorAttribute
    {
        public string actorId;
        public string attribute;

        public ActorAttribute(string actorId, string attribute)
        {
            this.actorId = actorId;
            this.attribute = attribute;
        }

        public bool MatchesId(string id)
        {
            // A match when the ids are equal or when either side is "Any"; for example an entry
            // for "Any" matches every speaker.
            return (actorId == id) || (id == Character.Type.Any.ToString()) || (actorId == Character.Type.Any.ToString());
        }

        public Character.Type GetIdAsType()
        {
            try
            {
                // Enum.Parse is case-sensitive; an unknown or empty id falls back to Spacemarine.
                return (Character.Type)Enum.Parse(typeof(Character.Type), actorId);
            } catch
            {
                return Character.Type.Spacemarine;
            }
        }

        public int GetAttributeAsInt()
        {
            if (!string.IsNullOrEmpty(attribute))
            {
                try
                {
                    // "12" gives 12, while empty or non-numeric text gives 0.
                    return int.Parse(attribute);
                }
                catch
                {
                    return 0;
                }
            }

            return 0;
        }
    }

    public string id = string.Empty;
    public string groupId = string.Empty;
    public Conditions conditions = new Conditions();
    public Results results = new Results();
    public List<Line> mainLines = new List<Line>();
    public List<LineSet> firstSpeakerPrefixLines = new List<LineSet>(); // this will be append to mainLines if first speaker requirement is met
    public List<LineSet> repeatLines = new List<LineSet>(); // repeatLines[0] when repeatCount = 1, repeatLines[size - 1] when repeatCount >= size 

    public int saveLoadId;
    /// <summary>
    /// Six slots indexed by the numeric value of Character.Type; types past index 5 are ignored by
    /// both accessors.
    /// </summary>
    public int[] characterRepeatCounts = new int[6];
    public bool repeatsArePriority;
    public bool noRepeating;

    /// <summary>
    /// A value above 0 is read as "this event has occurred", both here and in other events'
    /// otherEventIds checks.
    /// </summary>
    public int repeatCount = 0;

    public List<Line> GetRepeatLines()
    {
        if (repeatLines.Count > 0)
        {
            // The count is clamped to the last set: with three sets, repeatCount 1 picks set 0 and
            // repeatCount 5 picks set 2.
            int index = Mathf.Min(repeatLines.Count - 1, repeatCount - 1);
            return repeatLines[index].lines;
        }
            
        else
            return new List<Line>();
    }

    /// <summary>
    /// Walks a chain of tiebreaks and returns at the first one that separates the two events; when
    /// every rule ties it returns false, so neither event beats the other.
    /// </summary>
    public bool IsHigherPriorityThan(DialogueEvent other, DialogueSpeaker mainSpeaker, DialogueSpeaker otherSpeaker)
    {
        var mainCharacterId = mainSpeaker.GetActorId();

        // compare same type/valued conditions
        if (otherSpeaker != null)
        {
            // This event's own incompatibility is checked first, so when both events are
            // incompatible this one loses.
            if (HasIncompatibleWildcardLine(mainLines, otherSpeaker.GetActorId()))
                return false;

            if (HasIncompatibleWildcardLine(other.mainLines, otherSpeaker.GetActorId()))
                return true;
        }

        // An unplayed event beats a played one unless the played one sets repeatsArePriority; the
        // next check applies the same rule from the other side.
        if (this.repeatCount == 0 && other.repeatCount > 0 && !other.repeatsArePriority)
            return true;

        if (this.repeatCount > 0 && other.repeatCount == 0 && !repeatsArePriority)
            return false;

        // The speaker's last event stays ahead of everything except the wildcard and repeat rules
        // above.
        if (mainSpeaker.lastEvent == this)
            return true;

        if (mainSpeaker.lastEvent == other)
            return false;

        // REGULAR PRIORITY RULES

        if (this.GetHighestProgressFlagValue() > other.GetHighestProgressFlagValue())
            return true;

        if (this.GetHighestProgressFlagValue() < other.GetHighestProgressFlagValue())
            return false;

        // The event that needs a higher arc level for the main speaker wins.
        int prog = GetActorProgressCondition(mainCharacterId);
        int otherProg = other.GetActorProgressCondition(mainCharacterId);
        if (prog != otherProg)
            return prog > otherProg;

        // The more specific character location is, the higher priority
        if (conditions.LocationNullOrAny() && !other.conditions.LocationNullOrAny())
            return false;

        if (other.conditions.LocationNullOrAny() && !conditions.LocationNullOrAny())
            return true;

        // the more specific required item is, the higher priority
        if (conditions.HeldItemsCount() > other.conditions.HeldItemsCount())
            return true;

        if (conditions.HeldItemsCount() < other.conditions.HeldItemsCount())
            return false;

        return false;
    }

    private bool HasIncompatibleWildcardLine(List<Line> lines, string actorId)
    {
        // A wildcard line is incompatible when none of its variable lines is for actorId or
        // "Default"; for example, variable lines for only A and B make actor C incompatible.
        var wLines = lines.FindAll(x => x.actorId == Character.Type.Any.ToString());

        if (wLines != null && wLines.Count > 0)
        {
            if (wLines.Find(
                    wLine => wLine.variableActorLines.lines.Find(
                        subLine => subLine.actorId == actorId || subLine.actorId == "Default") == null) !=
                null)
            {
                // there's a wildcard line that is incompatible
                return true;
            }
        }

        return false;
    }

    public bool ConditionsAreMet(List<DialogueSpeaker> speakers, bool inPrivate)
    {
        // stops battle flashbacks from playing, which are duplicates of combat dialogue anyways
        if (id.Contains("Flashback"))
        {
            if (WorldManager.instance != null)
                return false;
        }

        // noRepeating blocks the event once it has been played.
        if (repeatCount > 0 && noRepeating)
            return false;

        // main arc progression
        foreach (var mainProgression in conditions.mainProgression)
        {
            // Every "!" is stripped to get the flag name, so "!metCaptain" passes only while
            // metCaptain is not met.
            var negate = mainProgression.Contains("!");
            var flagRaw = mainProgression.Replace("!", string.Empty);
            var flagMet = GameData.ProgressFlagMet(flagRaw);

            // The check fails whenever flagMet equals negate.
            if (flagMet && negate || (!flagMet && !negate))
                return false;
        }

        // other event event ids
        foreach (var otherEventId in conditions.otherEventIds)
        {
            var negate = otherEventId.Contains("!");
            var otherEventIdRaw = otherEventId.Replace("!", string.Empty);
            var otherEvent = EventManager.dialogueEvents.Find(x => x.id == otherEventIdRaw);
            // An id that matches no known event is skipped, so it never blocks the event.
            if (otherEvent == null)
                continue;
            var eventOccurred = otherEvent.repeatCount > 0;

            if (eventOccurred && negate || (!eventOccurred && !negate))
                return false;
        }

        // The speaker count must equal the actor list length exactly, wildcards included.
        if (conditions.actorIds.Count != speakers.Count)
            return false;

        // check speakers
        var anySpeakerIds = conditions.actorIds.FindAll(x => x == Character.Type.Any.ToString());
        // Each "Any" entry can absorb one speaker who is not named in the list: [X, Any] passes
        // for speakers X and Y but fails for Y and Z.
        int anyCount = anySpeakerIds.Count;

        foreach (var speaker in speakers)
        {
            var actorId = speaker.GetActorId();
            
            // if the speaker is supposed to be a different character
            if (!conditions.actorIds.Contains(actorId))
            {
                if (anyCount > 0)
                    anyCount--;
                // return false if this is a specific character speaking line and the character is not the one this is supposed to be
                else
                    return false;
            }

            // Check character arc level requirement
            var progression = GetActorProgressCondition(actorId);
            if (progression > 0)
            {
                // Enum.Parse runs only when a level above 0 is required for this actor.
                var prog = GameData.GetCharacterProgression((Character.Type)Enum.Parse(typeof(Character.Type), actorId));

                if (prog.progress < progression)
                    return false;
            }

            // check specific attributes of characters speaking
            DialogueEvent.ActorAttribute attr = conditions.actorHeldItems.Find(x => x.MatchesId(actorId));
            if (attr != null && !string.IsNullOrEmpty(attr.attribute))
            {
                // A speaker without a Character component can never meet an item requirement.
                if (!speaker.GetComponent<Character>())
                    return false;

                var headObject = speaker.GetComponent<Character>().headObject;
                var handObject = speaker.GetComponent<Character>().heldObject;
                var heldObjectName = string.Empty;
                if (headObject != null) heldObjectName = headObject.name;
                var equippedObjectName = string.Empty;
                if (handObject != null) equippedObjectName = handObject.name;

                // The required name is compared against both the head object and the held object;
                // either slot satisfies the check, or breaks it when negated.
                var negate = attr.attribute.Contains("!");
                var attrToCheck = attr.attribute.Replace("!", string.Empty);

                if (negate)
                {
                    // return false if negate is true and character IS holding the right object in the right hand
                    if (attrToCheck == heldObjectName || attrToCheck == equippedObjectName)
                        return false;
                }
                else
                {
                    // return false if negate is false and character is not holding the right thing
                    if (attrToCheck != heldObjectName &&
                        attrToCheck != equippedObjectName)
                        return false;
                }
            }
            
        }

        // Check if only in private
        if (conditions.privacy && !inPrivate)
            return false;

        // finally return false if the locationId is not the same as current room's location (or no room is loaded) if that locationId is not null
        if (!conditions.LocationNullOrAny() && (WorldManager.instance == null || conditions.locationId != WorldManager.instance.currentRoom.type.ToString()))
            return false;

        return true;
    }

    /// <summary>
    /// The first entry that matches, wildcards included, supplies the level; "3" gives 3.
    /// </summary>
    public int GetActorProgressCondition(string actorId)
    {
        var attr = conditions.actorArcProgression.Find(x => x.MatchesId(actorId));
        // No matching entry, like a non-numeric level, counts as 0.
        if (attr != null && !string.IsNullOrEmpty(attr.attribute))
        {
            int lvl = 0;
            int.TryParse(attr.attribute, out lvl);
            return lvl;
        }

        return 0;
    }

    /// <summary>
    /// Negated flags are ignored and the result is never below 0.
    /// </summary>
    public int GetHighestProgressFlagValue()
    {
        var val = 0;
        foreach (var c in conditions.mainProgression)
        {
            if (!c.Contains("!"))
                val = Mathf.Max(GameData.GetFlagValue(c), val);
        }

        return val;
    }

    /// <summary>
    /// A type whose value falls outside the six slots is not counted.
    /// </summary>
    public void IncrementCharacterRepeats(Character.Type character)
    {
        // don't jump out of bounds
        if (characterRepeatCounts.Length > ((int)character))
            characterRepeatCounts[(int)character]++;
    }

    public bool CurrentCharacterIsRepeating()
    {
        // Without a CharacterSelector the current character is never treated as repeating.
        if (CharacterSelector.instance)
        {
            var currentCharacter = CharacterSelector.instance.currentCharacter.type;
            if (characterRepeatCounts.Length > ((int)currentCharacter))
                return characterRepeatCounts[(int)currentCharacter] > 0;
        }

        return false;
    }

    public bool HasLineFor(Character.Type character)
    {
        // if event has a specific character id, check that first
        if (conditions.actorIds.Contains(character.ToString()))
            return true;

        // check that wildcard lines are compatible for the character in question
        else if (conditions.actorIds.Contains(Character.Type.Any.ToString()) && mainLines.Count > 0)
            // check variable actor lines of wildcard line
            return mainLines[0].variableActorLines.lines.Exists(x => x.actorId == character.ToString());

        return false;
    }
}
