namespace sollevik.VendLib {
    /// <summary>
    /// An item and its column difference (target minus current columns), as paired by
    /// VendTodo.GetVendTodoMessages and VendTodo.ApplyTodosToTicket.
    /// </summary>
    public class bk<TItemNid, TDiff> {
        public readonly TItemNid ItemNid;
        public readonly TDiff diff;

        public bk(TItemNid itemNid, TDiff diff) {
            this.ItemNid = itemNid;
            this.diff = diff;
        }
    }
}
