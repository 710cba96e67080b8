/*
 * Makes a TextMeshPro text bob up and down, with each character on a sine wave shifted by its
 * index. Setup copies the laid-out vertices as an unmodified source. Each LateUpdate eases the
 * wave amount toward its target, and AnimateVertexColors writes displaced copies of those source
 * vertices into the mesh. SetShouldWave and its two wrappers only set the target, so waving starts
 * and stops smoothly.
 */
using UnityEngine;
using TMPro;

public class WavyText : MonoBehaviour
{
    public float waveAmount = 0.1f;
    public float currentWaveAmount = 0f;
    public bool shouldWave = false;

    public TextMeshPro m_TextComponent;

    private bool hasTextChanged;

    /// <summary>
    /// Wave phase, which advances by 5 per second.
    /// </summary>
    public float t = 0;
    private float t2 = 0;

    TMP_TextInfo textInfo;
    private Matrix4x4 matrix;

    string lastText = "";

    TMP_MeshInfo[] cachedMeshInfo;

    struct VertexAnim
    {
        public float angleRange;
        public float angle;
        public float speed;
    }

    VertexAnim[] vertexAnim;

    private bool isSetup = false;

    private void OnEnable()
    {
        Setup();
    }

    private void Setup()
    {
        m_TextComponent.ForceMeshUpdate();
        textInfo = m_TextComponent.textInfo;

        hasTextChanged = true;
        // vertexAnim has 1024 entries and is indexed by character, so a text must keep its
        // character count below 1024.
        vertexAnim = new VertexAnim[1024];
        for (int i = 0; i < 1024; i++)
        {
            vertexAnim[i].angleRange = Random.Range(10f, 25f);
            vertexAnim[i].speed = Random.Range(1f, 3f);
        }
        // This copy is the baseline read every frame, so offsets never build up across frames.
        cachedMeshInfo = textInfo.CopyMeshInfoVertexData();
        lastText = m_TextComponent.text;
        isSetup = true;
    }

    void LateUpdate()
    {
        if (!isSetup)
        {
            return;
        }

        // Once the wave has settled at zero and is not wanted, the mesh is left untouched.
        if (currentWaveAmount == 0 && !shouldWave)
        {
            return;
        }

        // Changed text means a new layout, so the source copy is rebuilt.
        if (lastText != m_TextComponent.text)
        {
            Setup();
        }

        if (shouldWave)
        {
            // The easing depends on frame rate: at 60 fps the factor is about 0.17, so moving from
            // 0 toward 0.1 the amount reaches about 0.017 after one frame.
            currentWaveAmount = Mathf.Lerp(currentWaveAmount, waveAmount, 10f * Time.deltaTime);
        }
        else
        {
            currentWaveAmount = Mathf.Lerp(currentWaveAmount, 0, 10f * Time.deltaTime);
        }

        // Snapping to zero lets the idle check at the top of LateUpdate skip the work from the
        // next frame on.
        if (currentWaveAmount < 0.001f && !shouldWave)
        {
            currentWaveAmount = 0;
        }

        t += Time.deltaTime * 5f;
        AnimateVertexColors();
    }

    void AnimateVertexColors()
    {
        if (m_TextComponent == null)
        {
            return;
        }

        if (hasTextChanged)
        {
            cachedMeshInfo = textInfo.CopyMeshInfoVertexData();

            hasTextChanged = false;
        }

        int characterCount = textInfo.characterCount;
        for (int i = 0; i < characterCount; i++)
        {
            // Invisible characters such as spaces have no quad to move.
            if (!textInfo.characterInfo[i].isVisible)
            {
                continue;
            }
            var anim = vertexAnim[i];

            int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
            int vertexIndex = textInfo.characterInfo[i].vertexIndex;
            Vector3[] sourceVertices = cachedMeshInfo[materialIndex].vertices;
            // Vertices 0 and 2 are opposite corners of the character quad, so their midpoint is
            // its centre.
            Vector2 charMiddle = (sourceVertices[vertexIndex] + sourceVertices[vertexIndex + 2]) / 2;

            Vector3[] destinationVertices = textInfo.meshInfo[materialIndex].vertices;

            destinationVertices[vertexIndex] = sourceVertices[vertexIndex] - (Vector3)charMiddle;
            destinationVertices[vertexIndex + 1] = sourceVertices[vertexIndex + 1] - (Vector3)charMiddle;
            destinationVertices[vertexIndex + 2] = sourceVertices[vertexIndex + 2] - (Vector3)charMiddle;
            destinationVertices[vertexIndex + 3] = sourceVertices[vertexIndex + 3] - (Vector3)charMiddle;

            // Adding i to the phase puts neighbouring characters one radian apart, which makes the
            // wave travel along the text.
            Vector3 offset = new Vector3(0, Mathf.Sin(t + i) * currentWaveAmount, 0);
            matrix = Matrix4x4.TRS(offset, Quaternion.identity, Vector3.one);
            destinationVertices[vertexIndex] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex]);
            destinationVertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 1]);
            destinationVertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 2]);
            destinationVertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 3]);

            destinationVertices[vertexIndex] += (Vector3)charMiddle;
            destinationVertices[vertexIndex + 1] += (Vector3)charMiddle;
            destinationVertices[vertexIndex + 2] += (Vector3)charMiddle;
            destinationVertices[vertexIndex + 3] += (Vector3)charMiddle;

            vertexAnim[i] = anim;
        }
        // The edited vertex arrays are pushed to every sub-mesh, one per material, so TextMeshPro
        // draws them.
        for (int i = 0; i < textInfo.meshInfo.Length; i++)
        {
            textInfo.meshInfo[i].mesh.vertices = textInfo.meshInfo[i].vertices;
            m_TextComponent.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
        }
    }

    public void SetShouldWave(bool w)
    {
        shouldWave = w;
    }

    public void ActivateWave()
    {
        SetShouldWave(true);
    }

    public void DeactivateWave()
    {
        SetShouldWave(false);
    }

    /// <summary>
    /// Regenerates the text mesh, then reapplies the current wave offsets to it.
    /// </summary>
    public void ForceUpdate()
    {
        if (m_TextComponent != null)
        {
            m_TextComponent.ForceMeshUpdate();
        }

        AnimateVertexColors();
    }
}
