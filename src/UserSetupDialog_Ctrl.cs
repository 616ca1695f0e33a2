/*
 * Runs an account setup dialog that slides in from 1200 units above. It reveals up to four preset
 * user slots, one per OnAddUser call, and labels each with a random name from a fixed list.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Red;

public class UserSetupDialog_Ctrl : DialogController
{
    [SerializeField]
    private List<GameObject>            m_usersGameObjects;
    private int                         m_userCount;

    static string[] m_names  = { "Avery", "Blake", "Casey", "Drew", "Emery", "Finley", "Gale", "Harper", "Indy", "Jordan", "Kendall", "Logan", "Morgan", "Noel", "Parker" };

    #region Dialog Controls

    protected override bool OnInitialize()
    {
        MoveBy(gameObject, new Vector3(0f, 1200f, 0f));
        return true;
    }

    protected override void OnTerminate()
    {
    }

    protected override void OnEnter()
    {
        SlideDown(gameObject, 1200f, 0.5f, () => { Entered(); });
    }

    protected override void OnExit()
    {
        SlideUp(gameObject, 1200f, 0.5f, () => { Exited(); });
    }

    #endregion


    void Start()
    {
    }

    void Update()
    {
    }

    public void OnAddUser()
    {
        // Slots fill in list order, and once there are four users, further taps do nothing; the
        // list needs at least four entries. Names are drawn independently, so two slots can share
        // one.
        if (m_userCount < 4)
        {
            m_usersGameObjects[m_userCount].SetActive(true);
            string username = m_names[UnityEngine.Random.Range(0, m_names.Length)];
            m_usersGameObjects[m_userCount].GetComponentInChildren<Text>().text = username;
            m_userCount++;
        }
    }

    public void OnSelectAccount(Text _text)
    {
    }
}
