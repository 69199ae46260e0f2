/*
 * Kinds of attention notice; DrmWarning switches ReadWriteAttention to read-only DRM text.
 */
namespace ActivationClient
{
	public enum AttentionKind
	{
		None = 0,
		DrmWarning = 1,
	}
}
