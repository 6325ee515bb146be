/*
 * A test runner that opens the chat canvas as soon as it starts, and again through Open.
 */
using UnityEngine;
using System.Security.Cryptography;
using Facebook.Unity;
using UnityEngine.SceneManagement;
using Core;
using UnityEngine.UI;

public class testChat : Runner {
    public override void Start() {
        base.Start();
        ChatCanvas.Open();
    }

    public void Open() {
        ChatCanvas.Open();
    }
}
