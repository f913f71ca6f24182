/*
 * Stores one serializable node of a profile tree as a type string, a name and a list of child
 * nodes. RemoveNamedChild searches the tree depth-first, deletes the first matching profile entry,
 * and prunes a parent that becomes empty.
 */
using System;
using System.Collections.Generic;

public sealed class ProfileSnapshot
{
    public string profileType;

    public string profileName;

    public List<ProfileSnapshot> children;

    /// <summary>
    /// The supplied list is stored as given, not copied, so later changes made through either
    /// reference are seen by both. Null gets a fresh empty list.
    /// </summary>
    public ProfileSnapshot(string type, string name, List<ProfileSnapshot> profiles = null)
    {
        profileName = name;
        profileType = type;
        if (profiles == null)
        {
            children = new List<ProfileSnapshot>();
        }
        else
        {
            children = profiles;
        }
    }

    public ProfileSnapshot()
    {
        profileType = string.Empty;
        profileName = string.Empty;
        children = new List<ProfileSnapshot>();
    }

    /// <summary>
    /// Removes the first descendant whose type is one of three resolved constants and whose name
    /// equals active_file_path. It returns true once a removal has happened.
    /// </summary>
    public bool RemoveNamedChild(string active_file_path, ProfileSnapshot parent)
    {
        foreach (ProfileSnapshot next in children)
        {
            if ((next.profileType == StringResolver.DecodeString(-814986724) || next.profileType == StringResolver.DecodeString(-814986718) || next.profileType == StringResolver.DecodeString(-814986699)) && next.profileName == active_file_path)
            {
                // The method returns immediately after this Remove. Continuing the foreach would
                // make the enumerator throw on the changed list.
                children.Remove(next);
                // If this node is left with no children, it is removed from the parent that the
                // caller passed in. Pruning goes only one level up, and the top-level call passes
                // its own parent argument.
                if (parent != null && children.Count <= 0)
                {
                    parent.children.Remove(this);
                }
                return true;
            }
            // Recurses with this node as the parent, so the child can detach itself from this list
            // if it empties.
            if (next.RemoveNamedChild(active_file_path, this))
            {
                return true;
            }
        }
        return false;
    }
}
