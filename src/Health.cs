/*
 * Turns a Deformer's total deformation into a 0..1 health value and runs each linked electricity
 * effect for one second when health reaches zero.
 */
using UnityEngine;
using Deforma;

public class Health : MonoBehaviour {
    public float maxDeformation = 1f;
    public float health = 1f;
    public AnimationCurve functionalityCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public ElectricityEffect[] lightnings;
    private Deformer deformer;

    public float functionality { get { return functionalityCurve.Evaluate(health); } }

    private float maxParticleEmissionRate;

    void Awake() {
        deformer = GetComponent<Deformer>();
        // Also runs with the serialized health, so an object that starts at zero sparks at once.
        OnHealthChanged();
    }

    void Update() {
        if(deformer) {
            // Example: deformation 0.25 with maxDeformation 1 gives 0.75; any amount at or past
            // the maximum gives 0.
            var newHealth = 1 - Mathf.Clamp01(deformer.totalDeformation / maxDeformation);
            if(health != newHealth) {
                health = newHealth;
                OnHealthChanged();
            }
        }
    }

    private void OnHealthChanged() {
        if(health == 0) {
            foreach(var lightning in lightnings) {
                lightning.Generate(1f);
            }
        }
    }
}
