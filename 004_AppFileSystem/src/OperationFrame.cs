namespace App.FileSystem
{
    /// <summary>
    /// One step of a drive request's chain, made by a FileOperationFactory: it holds the request as
    /// this step passes it on, the step's approval (ShouldContinue) and its handling of the result
    /// (Unwind, called once the request has run or been stopped).
    /// </summary>
    public abstract class OperationFrame<TFrame, TRequest, TCheck>
        where TFrame : OperationFrame<TFrame, TRequest, TCheck>
    {
        private readonly Common.Core.Func<bool, TFrame> approve;
        private readonly Common.Core.Action<TFrame, TCheck> handle;

        protected OperationFrame(TRequest request, Common.Core.Func<bool, TFrame> approve, Common.Core.Action<TFrame, TCheck> handle)
        {
            this.Request = request;
            this.approve = approve;
            this.handle = handle;
        }

        public TRequest Request { get; set; }

        public bool ShouldContinue()
        {
            return this.approve == null || this.approve((TFrame)this);
        }

        public void Unwind(TCheck check)
        {
            if (this.handle != null)
            {
                this.handle((TFrame)this, check);
            }
        }
    }
}
