// Stand-in for the host platform's entity base (host not in the repository): entities compare by type and Id.
namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }

        public override bool Equals(object obj) => obj is BaseEntity other && other.GetType() == GetType() && other.Id == Id;
        public override int GetHashCode() => Id;
        public static bool operator ==(BaseEntity a, BaseEntity b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(BaseEntity a, BaseEntity b) => !(a == b);
    }
}
