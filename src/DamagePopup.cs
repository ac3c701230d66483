/*
 * Floating damage number that rises at FloatUpSpeed units per second and destroys its own
 * GameObject once Duration seconds have accumulated.
 */
using Fusion;
using TMPro;
using UnityEngine;

public class DamagePopup : MonoBehaviour
{
    public float FloatUpSpeed = 1f;
    public float Duration = 1f;
    public TextMeshPro DamageText;
    
    float _timer = 0f;
    
    public void Initialize(float damage, bool isCritical)
    {
        // F0 rounds to a whole number, so 12.6 shows as 13, and critical hits are wrapped in a red
        // rich-text tag.
        DamageText.text = isCritical ? $"<color=red>{damage:F0}</color>" : $"{damage:F0}";
        
        if (isCritical)
        {
            DamageText.fontSize *= 1.5f;
        }
    }

    void Update()
    {
        transform.Translate(Vector2.up * FloatUpSpeed * Time.deltaTime);
        _timer += Time.deltaTime;
        if (_timer >= Duration)
        {
            Destroy(gameObject);
        }
    }
}
