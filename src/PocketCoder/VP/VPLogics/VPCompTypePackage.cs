/*
 * Extends a type package with a selector, a converter, an optional expander and a placeholder,
 * plus a translation and a control factory. Contains and Get match a key against the Name of each
 * of these logics.
 */
namespace PocketCoder.VP.VPLogics
{
    using VPGraphics;
    using VPControls;

    public class VPCompTypePackage : VPTypePackage
    {
        protected VPLogic placeholder;
        protected VPLogic selector;
        protected VPLogic expander;
        protected VPLogic converter;

        protected VPPackageTranslation translate;

        protected VPCreateControl control;

        public VPCompTypePackage(string name, VPLogic placeholder, VPLogic constructor, VPLogic selector, VPLogic expander, VPLogic converter, VPPackageTranslation translate, VPCreateControl control)
            : base(name, constructor)
        {
            // Only the selector and the converter are required; the placeholder, expander,
            // translation and control may be null.
            if (selector == null)
            {
                throw new System.ArgumentNullException(Resources.getStr("Composite type package need a selector"));
            }
            
            if (converter == null)
            {
                throw new System.ArgumentException("Composite type package needs a conveter");
            }

            this.placeholder = placeholder;
            this.translate = translate;
            this.selector = selector;
            this.expander = expander;
            this.converter = converter;

            this.control = control;
        }

        public override bool Contains(string key)
        {
            // The placeholder is never matched, so it cannot be found through Contains or Get.
            return base.Contains(key) || this.selector.Name.Equals(key) || (this.expander != null && this.expander.Name.Equals(key)) || converter.Name.Equals(key);
        }

        public override VPLogic Get(string key)
        {
            // Names are checked in this order: constructor, selector, converter, then expander.
            // The first match wins, and an unknown key gives null.
            if (key.Equals(this.Constructor.Name))
            {
                return this.Constructor;
            }

            if (key.Equals(this.Selector.Name))
            {
                return this.Selector;
            }

            if (key.Equals(this.Converter.Name))
            {
                return this.Converter;
            }
            
            if (this.Expander != null && key.Equals(this.Expander.Name))
            {
                return this.Expander;
            }

            return null;
        }

        public virtual void Convert(VPComponent comp, VPVariable var)
        {
            // The component's logic is replaced by the converter. The given variable is then
            // assigned to its first child, which is cast to VPDynComponent.
            VPEnvironment.Instance.Replace(comp, this.Converter);
            
            if (var != null)
            {
                ((VPDynComponent)comp.Children[0]).Assign(var);
            }
        }

        public VPLogic Selector
        {
            get
            {
                return this.selector;
            }
        }

        public VPLogic Expander
        {
            get
            {
                return this.expander;
            }
        }

        public VPLogic Converter
        {
            get
            {
                return this.converter;
            }
        }

        public VPLogic Placeholder
        {
            get
            {
                return this.placeholder;
            }
        }

        public VPCreateControl Control
        {
            get
            {
                return this.control;
            }
        }

        public VPPackageTranslation Translate
        {
            get
            {
                return this.translate;
            }
        }

    }
}
