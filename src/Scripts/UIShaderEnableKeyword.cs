/*
 * Turns on a shader keyword in the renderer's shared material on enable, which affects every
 * renderer that uses that material.
 */
using UnityEngine;

public class UIShaderEnableKeyword : MonoBehaviour {
    [SerializeField] MeshRenderer mr;
    [SerializeField] string m_keyword = "DECALS";
    void OnEnable() {
        mr.sharedMaterial.EnableKeyword(m_keyword);
    }
}
