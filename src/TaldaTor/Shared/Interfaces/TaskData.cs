using System;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Research task data exchanged with the host; a null DueDate means no due date.</summary>
    public class TaskData
    {
        public string Text { get; set; }

        public int Priority { get; set; }

        public DateTime? DueDate { get; set; }

        public bool Complete { get; set; }
    }
}
