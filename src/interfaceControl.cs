/// <summary>The input that drives a unit: the local csControl or a peer's NetControl.</summary>
public interface interfaceControl {
	float horizontal { get; }
	float vertical { get; }
	csUnitBase unitNewTarget { get; set; }
}
