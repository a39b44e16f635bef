/*
 * Raises a canvas group's alpha by timer/_fadeDuration each frame, then sets it to 1 and loads the
 * named scene. The static call runs on the instance stored by the latest Awake, so a FadeManager
 * must have woken first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FadeManager : MonoBehaviour
{
    private static FadeManager _instance;

    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private float _fadeDuration = 0.5f;

    private void Awake()
    {
        _instance = this;
    }

    public static void LoadSceneWithFade(string sceneName)
    {
        _instance.StartCoroutine(_instance.FadeCoroutine(sceneName));
    }

    private IEnumerator FadeCoroutine(string sceneName)
    {
        for (float timer = 0; timer < _fadeDuration; timer += Time.deltaTime)
        {
            _canvasGroup.alpha = timer / _fadeDuration;
            yield return null;
        }

        _canvasGroup.alpha = 1;
        SceneManager.LoadScene(sceneName);
    }
}
