namespace RalneTec.Components;

/// The status light's states.
public enum StatusLightState { Good, Bad, Neutral }
