/*
 * Mutable copy of a Xamarin.InAppBilling product that implements the app's IProduct interface and
 * converts both ways. The constructor copies title, price, type, description and product id from a
 * billing product. ToXamarinProduct builds a new billing product from those same five values. Only
 * these five values are carried across in either direction.
 */
namespace SELRITRO.Droid
{
    using System;
    using InApps = Xamarin.InAppBilling;

    class Product : IProduct
    {
        String title;
        String price;
        String type;
        String description;
        String productId;

        /// <summary>
        /// Formats all five properties. Example: a null Price renders as "Price=", because
        /// String.Format writes null arguments as empty text.
        /// </summary>
        public override String ToString()
        {
            return String.Format("[Product: Title={0}, Price={1}, Type={2}, Description={3}, ProductId={4}]",
                Title, Price, Type, Description, ProductId);
        }

        public string Title {
            get { return this.title; }
            set { this.title = value; }
        }

        public string Price {
            get { return this.price; }
            set { this.price = value; }
        }

        public string Type {
            get { return this.type; }
            set { this.type = value; }
        }

        public string Description {
            get { return this.description; }
            set { this.description = value; }
        }

        public string ProductId {
            get { return this.productId; }
            set { this.productId = value; }
        }

        

        /// <summary>
        /// A null product throws NullReferenceException on the first property read.
        /// </summary>
        public Product (InApps.Product product) {
            this.Title = product.Title;
            this.Price = product.Price;
            this.Type = product.Type;
            this.Description = product.Description;
            this.ProductId = product.ProductId;
        }

        /// <summary>
        /// Returns a new billing product on every call, so changing the result does not change this
        /// object.
        /// </summary>
        public InApps.Product ToXamarinProduct() {
            var product = new InApps.Product();
            product.Title = this.Title;
            product.Price = this.Price;
            product.Type = this.Type;
            product.Description = this.Description;
            product.ProductId = this.ProductId;
            return product;
        }
    }
}
