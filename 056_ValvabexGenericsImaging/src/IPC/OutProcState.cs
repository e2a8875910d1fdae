namespace Valvabex.Generics.Imaging.IPC
{
    /// <summary>
    /// The state the capture master writes its request under: the context stays Idle while the
    /// request is written, Ready (set by WaitOne) lets the host start.
    /// </summary>
    static class OutProcState
    {
        public const Valvabex.Generics.OutProcState Write = Valvabex.Generics.OutProcState.Idle;
    }
}
