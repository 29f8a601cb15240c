/*
 * Pulses the alpha of an Image, or of a Text when there is no Image, between two limits using
 * CrossFadeAlpha. Update starts a fade toward the opposite limit each time the current alpha
 * reaches one of them.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class ui_flash: MonoBehaviour
{
    public bool m_autostart = true;
    public float m_inteval = 1.0f;
    public float m_alpha_min = 0.5f;
    public float m_alpha_max = 1.0f;

    Image m_image;
    Text m_text;
    MaskableGraphic m_graph;
    bool m_bflash = true;

    void Awake()
    {
        m_image = GetComponent<Image>();
        m_text = GetComponent<Text>();
 
        m_graph = null;
        if (m_image != null)
            m_graph = m_image;
        else if (m_text != null)
            m_graph = m_text;
    }
    void Start() {
    }
    void Update()
    {
		if (m_bflash && m_graph != null) {
			// A new fade starts only once the alpha sits on a limit, so no branch fires mid-fade.
			// If the alpha starts at neither limit, e.g. 0.8 with the defaults, no fade ever
			// begins.
			if (Mathf.Approximately (m_graph.canvasRenderer.GetColor ().a, m_alpha_min)) {
				m_graph.CrossFadeAlpha (m_alpha_max, m_inteval, false);
			} else if (Mathf.Approximately (m_graph.canvasRenderer.GetColor ().a, m_alpha_max)) {
				m_graph.CrossFadeAlpha (m_alpha_min, m_inteval, false);
			}
		}
    }

	public void SetEnable(bool b)
	{
		m_bflash = b;
        // Resets the color to opaque white whether flashing is turned on or off.
        m_graph.color = new Color (1, 1, 1, 1);
	}

}
