using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the current page, the pages under it and the panels shown over it. It starts on TitleUI.
/// </summary>
public class UIAssistant : MonoBehaviour
{
    public static UIAssistant main;

    string currentPage = "TitleUI";
    Stack<string> previousPages = new Stack<string>();
    HashSet<string> visiblePanels = new HashSet<string>();

    void Awake()
    {
        main = this;
    }

    public string GetCurrentPage()
    {
        return currentPage;
    }

    public void ShowPage(string name)
    {
        previousPages.Push(currentPage);
        SetPage(name);
    }

    public void StackPage(string name, bool flag)
    {
        ShowPage(name);
    }

    public void ShowPreviousPage()
    {
        if(previousPages.Count > 0)
            SetPage(previousPages.Pop());
    }

    /// <summary>
    /// A page change closes the panels shown over the old page.
    /// </summary>
    void SetPage(string name)
    {
        foreach(var panel in new List<string>(visiblePanels))
            SetPanelVisible(panel, false, false);

        currentPage = name;
        Debug.Log("UIAssistant: page " + name);
    }

    public void SetPanelVisible(string name, bool visible, bool flag)
    {
        if(visible)
            visiblePanels.Add(name);
        else
            visiblePanels.Remove(name);
        Debug.Log("UIAssistant: panel " + name + (visible ? " shown" : " hidden"));
    }

    public void SetPanelRefresh(string name)
    {
        Debug.Log("UIAssistant: refresh " + name);
    }
}
