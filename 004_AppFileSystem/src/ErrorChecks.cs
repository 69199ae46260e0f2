/*
 * Maps combinations of boolean flags to integer result codes: 0 when no flag fires, a negative
 * value otherwise. Every check derives from ErrorCheck, whose Evaluate returns -5 when IsEnabled
 * is set and 0 otherwise. Each override tests its own flags in a fixed order and returns the code
 * of the first one that is true. Only if none is true does it defer to the base. Subclasses
 * without an override behave exactly like the base. Callers set the properties and then call
 * Evaluate, which only reads them and changes no state.
 */
namespace App.FileSystem
{
    /// <summary>
    /// Base of every check; IsEnabled is the lowest-priority condition, consulted only after a
    /// subclass finds none of its own flags set.
    /// </summary>
    public abstract class ErrorCheck
    {
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Overrides reach this only as their last step, so 0 comes back only when every flag
        /// tested along the way is false and IsEnabled is false too.
        /// </summary>
        public virtual int Evaluate()
        {
            if (this.IsEnabled)
            {
                return -5;
            }
            return 0;
        }
    }

    public sealed class ReadOnlyCheck : ErrorCheck
    {
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Example: with IsReadOnly and IsEnabled both true the result is -1, because the read-only
        /// test returns before the base is consulted.
        /// </summary>
        public override int Evaluate()
        {
            if (this.IsReadOnly)
            {
                return -1;
            }
            return base.Evaluate();
        }
    }

    public sealed class ExistsCheck : ErrorCheck
    {
        public bool IsPresent { get; set; }

        public override int Evaluate()
        {
            if (this.IsPresent)
            {
                return -3;
            }
            return base.Evaluate();
        }
    }

    public sealed class LockedCheck : ErrorCheck
    {
        public bool IsLocked { get; set; }

        public override int Evaluate()
        {
            if (this.IsLocked)
            {
                return -183;
            }
            return base.Evaluate();
        }
    }

    /// <summary>
    /// Adds nothing, so Evaluate is the base rule alone: -5 or 0 depending on IsEnabled.
    /// </summary>
    public sealed class BasicCheck : ErrorCheck
    {
    }

    public sealed class DeniedCheck : ErrorCheck
    {
        public bool IsDenied { get; set; }

        /// <summary>
        /// IsDenied yields the same -5 as the base, so the result is -5 when either IsDenied or
        /// IsEnabled is true and 0 only when both are false.
        /// </summary>
        public override int Evaluate()
        {
            if (this.IsDenied)
            {
                return -5;
            }
            return base.Evaluate();
        }
    }

    public sealed class FlagPairCheck : ErrorCheck
    {
        public bool FirstFlag { get; set; }
        public bool SecondFlag { get; set; }

        /// <summary>
        /// FirstFlag outranks SecondFlag: with both true the result is -5, and with only SecondFlag
        /// true it is -1 even when IsEnabled is also set.
        /// </summary>
        public override int Evaluate()
        {
            if (this.FirstFlag)
            {
                return -5;
            }
            if (this.SecondFlag)
            {
                return -1;
            }
            return base.Evaluate();
        }
    }

    public sealed class ActiveFlagPairCheck : ErrorCheck
    {
        public bool ActiveFlag { get; set; }
        public bool SecondFlag { get; set; }

        /// <summary>
        /// Same precedence as FlagPairCheck: ActiveFlag gives -5, then SecondFlag gives -1, then
        /// the base rule applies.
        /// </summary>
        public override int Evaluate()
        {
            if (this.ActiveFlag)
            {
                return -5;
            }
            if (this.SecondFlag)
            {
                return -1;
            }
            return base.Evaluate();
        }
    }

    public sealed class SecondFlagCheck : ErrorCheck
    {
        public bool SecondFlag { get; set; }

        public override int Evaluate()
        {
            if (this.SecondFlag)
            {
                return -1;
            }
            return base.Evaluate();
        }
    }

    public sealed class NegatedPairCheck : ErrorCheck
    {
        public bool FirstFlag { get; set; }
        public bool SecondFlag { get; set; }

        /// <summary>
        /// Either flag alone is enough, and both true still gives -3; the base is consulted only
        /// when both are false.
        /// </summary>
        public override int Evaluate()
        {
            if (this.FirstFlag || this.SecondFlag)
            {
                return -3;
            }
            return base.Evaluate();
        }
    }

    public sealed class SecondFlagStrictCheck : ErrorCheck
    {
        public bool SecondFlag { get; set; }

        public override int Evaluate()
        {
            if (this.SecondFlag)
            {
                return -3;
            }
            return base.Evaluate();
        }
    }

    /// <summary>
    /// Like BasicCheck, this and the other member-less checks in this file inherit Evaluate
    /// unchanged, so IsEnabled is their only input.
    /// </summary>
    public sealed class NoOpCheck : ErrorCheck
    {
    }

    public sealed class PassCheck : ErrorCheck
    {
    }

    public sealed class FallbackCheck : ErrorCheck
    {
    }

    public sealed class ProbeCheck : ErrorCheck
    {
    }

    public sealed class TraceCheck : ErrorCheck
    {
    }

    public sealed class SharedFlagPairCheck : ErrorCheck
    {
        public bool ActiveFlag { get; set; }
        public bool SecondFlag { get; set; }

        /// <summary>
        /// ActiveFlag is tested first, so ActiveFlag and SecondFlag both true gives -5, not -1.
        /// </summary>
        public override int Evaluate()
        {
            if (this.ActiveFlag)
            {
                return -5;
            }
            if (this.SecondFlag)
            {
                return -1;
            }
            return base.Evaluate();
        }
    }

    public sealed class OrderedFlagCheck : ErrorCheck
    {
        public bool FirstFlag { get; set; }
        public bool SecondFlag { get; set; }

        /// <summary>
        /// SecondFlag is tested before FirstFlag, so with both true the result is -3, not -183;
        /// swapping the two tests would change that outcome.
        /// </summary>
        public override int Evaluate()
        {
            if (this.SecondFlag)
            {
                return -3;
            }
            if (this.FirstFlag)
            {
                return -183;
            }
            return base.Evaluate();
        }
    }

    public sealed class ReadFlagCheck : ErrorCheck
    {
        public bool ReadFlag { get; set; }

        public override int Evaluate()
        {
            if (this.ReadFlag)
            {
                return -3;
            }
            return base.Evaluate();
        }
    }

    public sealed class WriteFlagCheck : ErrorCheck
    {
        public bool WriteFlag { get; set; }

        public override int Evaluate()
        {
            if (this.WriteFlag)
            {
                return -3;
            }
            return base.Evaluate();
        }
    }

    public sealed class IdleCheck : ErrorCheck
    {
    }

    public sealed class SpareCheck : ErrorCheck
    {
    }

    public sealed class QuadFlagCheck : ErrorCheck
    {
        public bool ModeFlag { get; set; }
        public bool ExtraFlag { get; set; }
        public bool DeleteFlag { get; set; }
        public bool LockFlag { get; set; }

        /// <summary>
        /// Tests run in the order ModeFlag, DeleteFlag, LockFlag. For example, DeleteFlag and
        /// LockFlag both true gives -183, and ModeFlag true gives -2 whatever the others hold.
        /// </summary>
        public override int Evaluate()
        {
            if (this.ModeFlag)
            {
                return -2;
            }
            if (this.DeleteFlag)
            {
                return -183;
            }
            if (this.LockFlag)
            {
                return -123;
            }
            return base.Evaluate();
        }
    }
}
