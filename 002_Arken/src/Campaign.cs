/*
 * Serializable record of one campaign. The name, world name, creator and creation date are fixed
 * in the constructor, and only the description can change later, through SetDescription. The
 * private setters have empty bodies, so every field is written directly. ToString returns the
 * name, so a list shows campaigns by name.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;

[System.Serializable]
public class Campaign
{
    string _name;
    string _creationDate;
    string _creator;
    string _description;
    string _world;

    public Campaign(string name, string world)
    {
        _name = name;
        // ToShortDateString formats with the current culture, so the stored text depends on the
        // machine's locale at creation.
        _creationDate = System.DateTime.Now.ToShortDateString();
        _creator = AccountManager.currentUser;
        _world = world;
    }

    public string Name
    {
        get
        {
            return _name;
        }
        private set
        {

        }
    }
    public string CreationDate
    {
        get
        {
            return _creationDate;
        }
        private set
        {

        }
    }
    public string Creator
    {
        get
        {
            return _creator;
        }
        private set
        {

        }
    }
    public string Description
    {
        get
        {
            return _description;
        }
        private set
        {

        }
    }
    public string World
    {
        get
        {
            return _world;
        }
        private set
        {

        }
    }

    public void SetDescription(string description)
    {
        _description = description;
    }

    public override string ToString()
    {
        return _name;
    }
}
