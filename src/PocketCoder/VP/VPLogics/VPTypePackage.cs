using System;

namespace PocketCoder.VP.VPLogics
{
    /// <summary>
    /// A basic package holds one logic, its constructor. EvalType is copied from that constructor
    /// once, when the package is built.
    /// </summary>
    public class VPTypePackage
    {
        protected string name;
        protected VPLogic constructor;

        protected VPEvalType evaltype;

        /// <summary>
        /// Generate a new typepackage
        /// </summary>
        /// <param name="name">an id for this package</param>
        /// <param name="constructor">intital vplogic clas</param>
        public VPTypePackage(String name, VPLogic constructor)
        {
            // Both arguments are required, and an empty name counts as missing.
            if (name == null || name == "")
            {
                throw new ArgumentNullException(Resources.getStr("Packages need a name, to identifiy them"));
            }

            if (constructor == null)
            {
                throw new ArgumentNullException(Resources.getStr("Packages need a constructor"));
            }

            this.name = name;
            this.constructor = constructor;

            this.evaltype = constructor.EvalType;
        }

        /// <summary>
        /// Determines wheter this package contains a spezific logic
        /// </summary>
        /// <param name="key">logic's id</param>
        /// <returns>true, if logic is in this package</returns>
        public virtual bool Contains(String key)
        {
            // A plain package matches only its constructor's name; subclasses widen this.
            return this.constructor.Name.Equals(key);
        }

        /// <summary>
        /// Get the logic with given key within the package
        /// </summary>
        /// <param name="key">id of logic</param>
        /// <returns></returns>
        public virtual VPLogic Get(String key)
        {
            return (Contains(key)) ? this.Constructor : null;
        }

        /// <summary>
        /// Determines whether this typesystem is equally evaluated
        /// </summary>
        /// <param name="type">other typesystem</param>
        /// <returns>true, if they are equal</returns>
        public Boolean EvalsTo(VPEvalType type)
        {
            return this.EvalType.Equals(type);
        }

        /// <summary>
        /// Readonly accessor to the name
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Readonly accessor to package's constructor
        /// </summary>
        public VPLogic Constructor
        {
            get
            {
                return this.constructor;
            }
        }

        /// <summary>
        /// Readonly accessor to eval type
        /// </summary>
        public VPEvalType EvalType
        {
            get
            {
                return this.evaltype;
            }
        }
    }
}
