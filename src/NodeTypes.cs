/// <summary>
/// The state a raw volume read carries between calls.
/// </summary>
internal struct ContextBlock {
}

/// <summary>
/// Called for a node as a drive is read.
/// </summary>
internal delegate void NodeAction(TreeNode node);
