/*
 * Stores a string parameter list set through setParamList.
 */
using UnityEngine;

public class ServerDialog : MonoBehaviour
{
    public string[] paramList;
    public void setParamList(string[] _pl)
    {
        paramList = _pl;
    }
}
